/*
 * Provides the Windows service's component setup and teardown, the plain data structures for SMTP
 * settings, per-report scheduling and mail settings, queue statistics and telephony instance
 * connections, and the fixed report label tables in German, Dutch, English, French and Italian.
 * Each language table uses the same index for the same label, so a caller picks one table and
 * reads labels by position. decrypt_password first reads a key from svg_ta_globalsettings through
 * an already opened connection. A missing key selects the machine-bound protection scheme, and a
 * present key selects AES decryption with that key. Any failure is logged with a progress marker
 * and yields an empty string.
 */
namespace EvvaNia
{
    using Spire.Pdf;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Security.Cryptography;
    using System.ServiceProcess;
    using System.Text;

    public partial class Service1 : ServiceBase
    {
        //! <summary>
        //! @brief disposes the service components
        //! </summary>
        //! <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The container only exists once InitializeComponent has run, so the null check lets
            // Dispose run safely on an instance whose setup never completed, and managed
            // components are released only on an explicit dispose, not during finalization.
            if (disposing && (this.components != null))
                this.components.Dispose();
            // The base class must always be called, whether or not disposing is true, so that
            // ServiceBase can release its own resources.
            base.Dispose(disposing);
        }

        //! <summary>
        //! @brief initializes the service components
        //! </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        //! <summary>
        //! @brief contains the SMTP configuration used for email communication
        //! </summary>
        public struct W2ASMTP
        {
            //! the smtp mail database
            public string smtpmaildatabase;

            //! the smtp mail table
            public string smtpmailtable;

            //! the smtp configuration database
            public string smtpconfigurationdatabase;

            //! the smtp configuration table
            public string smtpconfigurationtable;
        }

        //! <summary>
        //! @brief contains the settings that belong to a single report
        //! </summary>
        public struct REPORTSTRUCT
        {
            //! the report id
            public int m_reportid;

            //! the report name
            public string m_name;

            //! the frequency type (daily or weekly, monthly)
            public int m_frequencytype;

            //! the days of the week
            public int m_frequencydaysofweek;

            //! the execution date and execution time
            public DateTime m_frequencyexecutiontime;

            //! the report date type (reporting period)
            public int m_reportdatetype;

            //! the TO recipients
            public string m_torecipients;

            //! the CC recipients
            public string m_ccrecipients;

            //! the email subject
            public string m_subject;

            //! the email body
            public string m_body;

            //! html layout flag
            public bool m_htmllayout;

            //! email importance flag
            public bool m_importance;

            //! read confirmation flag
            public bool m_readconfirmation;

            //! the attachments
            public string m_attachments;

            //! the hidden attachments
            public string m_hiddenattachments;

            //! the smtp configuration id
            public int m_smtpconfigurationid;

            //! the language inside the report
            public int m_language;

            //! start of the office hours
            public DateTime m_starttime_officehours;

            //! end of the office hours
            public DateTime m_endtime_officehours;

            //! the time interval at which the report has to be checked and executed
            public int m_interval_in_minutes;

            //! the BCC recipients
            public string m_bccrecipients;

            //! the report request
            public string m_request;

            //! the report request id
            public int m_requestid;
        }

        //! <summary>
        //! @brief contains statistics for one queue
        //! </summary>
        public struct STATQUEUE
        {
            //! the queue id
            public int queuenameid;

            //! statistic parts as string
            public string statqueuestring0,
                statqueuestring1,
                statqueuestring2,
                statqueuestring3,
                statqueuestring4,
                statqueuestring5,
                statqueuestring6,
                statqueuestring7;
        }

        //! <summary>
        //! @brief this struct contains information about a single Velvodex VisualGroups (Q4S) configuration
        //! </summary>
        public struct Q4SWYXINSTANCE
        {
            //! internal queueownerid
            public int queueownerid;

            //! name (short name) of the Velvodex VisualGroups configuration
            public string name;

            //! network name of the velvodex pbx
            public string swyxserver;

            //! the sql connection string
            public string connectionstring;

            //! the database name
            public string database;

            //! denotes the date of installation
            public DateTime startdate;
        }

        //! the salt used for the machine-protected passwords of old installations
        protected static byte[] smtp_entropy =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00
        };

        /// <summary>
        /// German report labels; entries line up by index with the other language tables, so index
        /// 10 is the queue label and index 19 the page label in every language, and index 0 is an
        /// empty placeholder. A month number m sits at index 30 + m, for example March (3) at 33,
        /// and weekdays run from Monday at 24 to Sunday at 30. Entries containing \n put a column
        /// header on two lines.
        /// </summary>
        private static string[] german =
        {
            "", // 0
            "Nutzung täglich", // 1
            "Nutzung wöchentlich", // 2
            "Nutzung monatlich", // 3
            "Erläuterung", // 4
            "Quelle", // 5
            "Nutzung von bis", // 6
            "Startzeit", // 7
            "Endzeit", // 8
            "Erstellt am", // 9
            "Warteschlange", // 10
            "Globale Statistiken", // 11
            "Zeitspanne", // 12
            "Alle Anrufe", // 13
            "Angenommene\nAnrufe", // 14
            "Verpasste\nAnrufe", // 15
            "Ø Sprechzeit", // 16
            "Ø Wartezeit", // 17
            "Servicelevel", // 18
            "Seite", // 19
            "von", // 20
            "Benutzer", // 21
            "Anteil an Gesamt", // 22
            "Rel. Anteil an Gesamt", // 23
            "Montag", // 24
            "Dienstag", // 25
            "Mittwoch", // 26
            "Donnerstag", // 27
            "Freitag", // 28
            "Samstag", // 29
            "Sonntag", // 30
            "Januar", // 31
            "Februar", // 32
            "März", // 33
            "April", // 34
            "Mai", // 35
            "Juni", // 36
            "Juli", // 37
            "August", // 38
            "September", // 39
            "Oktober", // 40
            "November", // 41
            "Dezember", // 42
            "_Total_", // 43
            "Weitere Informationen zu Nutzungsberichten finden Sie in der der VelvodexIt! Dokumentation, Kapitel „VelvodexIt! mit VisualGroups verwenden“, Abschnitt „Berichte auswerten“.", //44
            "Weiterleitung",  //45
            "kein Benutzer verfügbar",  //46
            "nach max. Wartezeit",  //47
            "Verpasst durch\nWeiterleitung",  //48
            "Auswirkung auf\nServicelevel",  //49
            "Anzahl der Anrufe die von nicht zugeordneten Benutzern der Warteschlange(n) angenommen wurden:",  //50
            "Nicht zugeordnete Benutzer",  //51
            "Angenommene Anrufe",  //52
            "Anteil an Gesamt",  //53
            "Auf Anfrage",  //54
            "Kategorie",  //55
            "Anzahl",  //56
            "Prozentsatz der Gesamtzahl",  //57
            "Prozentualer Anteil ohne nicht kategorisierte Anrufe",  //58
            "Nicht kategorisiert", //59
            "maximale Anzahl wartende Anrufer", //60
            "geschlossen" //61
    };

    /// <summary>
    /// Dutch report labels, kept index-aligned with the German, English, French and Italian tables,
    /// so any new label has to be appended at the same index in all five arrays or lookups will
    /// return text from the wrong row.
    /// </summary>
    private static string[] dutch =
        {
            "", // 0
            "Dagrapportage", // 1
            "Weekrapportage", // 2
            "Maandrapportage", // 3
            "Beschrijving", // 4
            "Bron", // 5
            "Ingeplande rapportage", // 6
            "Starttijd", // 7
            "Eindtijd", // 8
            "Aangemaakt", // 9
            "Wachtrij", // 10
            "Globale statistieken", // 11
            "Tijdsperiode", // 12
            "Totaal\noproepen", // 13
            "Beantwoorde\noproepen", // 14
            "Gemiste\noproepen", // 15
            "Gemiddelde\nspreektijd", // 16
            "Gemiddelde\nwachttijd", // 17
            "Servicelevel", // 18
            "Pagina", // 19
            "van", // 20
            "Gebruiker", // 21
            "Percentage totaal", // 22
            "Percentage\nt.o.v. totaal", // 23
            "maandag", // 24
            "dinsdag", // 25
            "woensdag", // 26
            "donderdag", // 27
            "vrijdag", // 28
            "zaterdag", // 29
            "zondag", // 30
            "Januari", // 31
            "Februari", // 32
            "Maart", // 33
            "April", // 34
            "Mei", // 35
            "Juni", // 36
            "Juli", // 37
            "Augustus", // 38
            "September", // 39
            "Oktober", // 40
            "November", // 41
            "December", // 42
            "_Totaal_", // 43
            "Meer informatie over dit rapport kan gevonden worden in de Velvodex VisualGroups documentatie in hoofdstuk 'Evaluate reports'.",  //44
            "Doorschakeling",  //45
            "geen agent beschikbaar",  //46
            "na max. wachttijd",  //47
            "Gemist wegens\ndoorschakeling",  //48
            "Afname\nservicelevel",  //49
            "Aantal gesprekken dat door niet toegewezen gebruikers van de wachtrij(en) zijn aangenomen:",  //50
            "Niet toegewezen gebruiker",  //51
            "Beantwoorde oproepen",  //52
            "Percentage totaal",  //53
            "Op verzoek",  //54
            "Categorie",  //55
            "Aantal",  //56
            "Percentage van totaal",  //57
            "Percentage exclusief niet gecategoriseerd",  //58
            "Niet gecategoriseerd", //59
            "max. aantal wachtende", //60
            "gesloten" //61
    };

        /// <summary>
        /// English report labels in the same index layout; here too, months start at index 31 and
        /// weekdays at index 24, and the _Total_ marker sits at index 43.
        /// </summary>
        private static string[] english =
        {
            "", // 0
            "Daily report", // 1
            "Weekly report", // 2
            "Monthly report", // 3
            "Description", // 4
            "Source", // 5
            "Scheduled report", // 6
            "Start time", // 7
            "End time", // 8
            "Created on", // 9
            "Queue", // 10
            "Global statistics", // 11
            "Time period", // 12
            "Total amount\nof calls", // 13
            "Answered\ncalls", // 14
            "Missed\ncalls", // 15
            "Average\nspeaking time", // 16
            "Average\nwaiting time", // 17
            "Service level", // 18
            "Page", // 19
            "of", // 20
            "User", // 21
            "Percentage of total", // 22
            "Rel. perc. of total", // 23
            "Monday", // 24
            "Tuesday", // 25
            "Wednesday", // 26
            "Thursday", // 27
            "Friday", // 28
            "Saturday", // 29
            "Sunday", // 30
            "January", // 31
            "February", // 32
            "March", // 33
            "April", // 34
            "May", // 35
            "June", // 36
            "July", // 37
            "August", // 38
            "September", // 39
            "October", // 40
            "November", // 41
            "December", // 42
            "_Total_", // 43
            "For further information on usage reports, please refer to the Velvodex VisualGroups documentation, chapter 'Evaluate reports'.",  //44
            "Overflow",  //45
            "no agent available",  //46
            "after max. waiting time",  //47
            "Transferred\nto overflow",  //48
            "Effect on Servicelevel",  //49
            "Number of calls that were not accepted by assigned users of the queue(s):",  //50
            "Unassigned user",  //51
            "Answered calls",  //52
            "Percentage of total",  //53
            "Manual request",  //54
            "Category",  //55
            "Amount",  //56
            "Percentage of total",  //57
            "Percentage share without uncategorized calls",  //58
            "Not categorized", //59
            "max. number of waiting callers", //60
            "closed" //61
    };

        /// <summary>
        /// French report labels in the same index layout; unlike some other tables, the headers at
        /// 13 to 17 are single-line strings without a \n break.
        /// </summary>
        private static string[] francais =
        {
            "", // 0
            "Rapport journalier", // 1
            "Rapport hebdomadaire", // 2
            "Rapport mensuel", // 3
            "Description", // 4
            "Source", // 5
            "Rapport programmé", // 6
            "Heure de début", // 7
            "Heure de fin", // 8
            "Créé le", // 9
            "File d'attente", // 10
            "Statistiques globales", // 11
            "Période de temps", // 12
            "Nombre total d'appels", // 13
            "Appels traités", // 14
            "Appels manqués", // 15
            "Ø temps de parole", // 16
            "Ø temps d'attente", // 17
            "Niveau de service", // 18
            "Page", // 19
            "de", // 20
            "Utilisateur", // 21
            "Pourcentage du total", // 22
            "Rel. Pourcent. du total", // 23
            "Lundi", // 24
            "Mardi", // 25
            "Mercredi", // 26
            "Jeudi", // 27
            "Vendredi", // 28
            "Samedi", // 29
            "Dimanche", // 30
            "Janvier", // 31
            "Février", // 32
            "Mars", // 33
            "Avril", // 34
            "Mai", // 35
            "Juin", // 36
            "Juillet", // 37
            "Août", // 38
            "Septembre", // 39
            "Octobre", // 40
            "Novembre", // 41
            "Décembre", // 42
            "_Total_", // 43
            "Pour en savoir plus sur les rapports d'utilisation, veuillez vous reporter à la documentation Velvodex VisualGroups, chapitre 'Evaluate reports'.",  //44
            "Transfert d'appel ",  //45
            "Pas d´usager disponible",  //46
            "Après attente max.",  //47
            "Manqué lors du transfert",  //48
            "Niveau de service (+/-)",  //49
            "Nombre d'appels qui n'ont pas été acceptés par les utilisateurs désignés de la ou des files d'attente:",  //50
            "Utilisateur non désigné",  //51
            "Appels traités",  //52
            "Pourcentage du total",  //53
            "Sur demande",  //54
            "Catégorie",  //55
            "Quantité",  //56
            "Pourcentage du total",  //57
            "Part en pourcentage sans appels non catégorisés",  //58
            "Non catégorisé", //59
            "nombre maximum d'appelants en attente", //60
            "fermé" //61
        };

        /// <summary>
        /// Italian report labels in the same index layout as the other four tables, ending at index
        /// 61.
        /// </summary>
        private static string[] italiano =
        {
            "", // 0
            "Rapporto giornaliero", // 1
            "Rapporto settimanale", // 2
            "Rapporto mensile", // 3
            "Descrizione", // 4
            "Fonte", // 5
            "Rapporto pianificato", // 6
            "Ora avvio", // 7
            "Ora fine", // 8
            "Creato il", // 9
            "Coda", // 10
            "Statistiche globali", // 11
            "Periodo", // 12
            "Numero totale delle chiamate", // 13
            "Chiamate risposte", // 14
            "Chiamate perse", // 15
            "Ø durata conversazione", // 16
            "Ø attesa", // 17
            "Livello servizio", // 18
            "Pagina", // 19
            "di", // 20
            "Utente", // 21
            "Percent. del totale", // 22
            "Percent. rel. del totale", // 23
            "Lunedí", // 24
            "Martedí", // 25
            "Mercoledí", // 26
            "Giovedí", // 27
            "Venerdí", // 28
            "Sabato", // 29
            "Domenica", // 30
            "Gennaio", // 31
            "Febbraio", // 32
            "Marzo", // 33
            "Aprile", // 34
            "Maggio", // 35
            "Giugno", // 36
            "Luglio", // 37
            "Agosto", // 38
            "Settembre", // 39
            "Ottobre", // 40
            "Novembre", // 41
            "Dicembre", // 42
            "_Total_", // 43
            "Per ulteriori informazioni sui report di utilizzo, consultare la documentazione di Velvodex VisualGroups, capitolo 'Evaluate reports'.",  //44
            "L'inoltro di chiamata",  //45
            "Nessun utente disponibile",  //46
            "Dopo el periodo di attesa",  //47
            "Mancata rispedizione",  //48
            "Livello di servizio (+/-)",  //49
            "Numero di chiamate che non sono state accettate dagli utenti assegnati della coda (o delle code):",  //50
            "Utente non assegnate",  //51
            "Chiamate risposte",  //52
            "Percent. del totale",  //53
            "Su richiesta",  //54
            "Categoria",  //55
            "Quantità",  //56
            "Percentuale del totale",  //57
            "Quota percentuale senza chiamate non categorizzate",  //58
            "Non categorizzato", //59
            "numero massimo di chiamanti in attesa", //60
            "chiuso" //61
    };

        //! @brief salt used for encryption of smtp communication (belongs to binary key in table svg_ta_globalsettings)
        protected static byte[] smtp_entropy_reser =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        //! <summary>
        //! @brief salt for the encryption of user credentials at the Velvodex VisualGroups database
        //! </summary>
        protected static byte[] sql_entropy =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        //! <summary>
        //! @brief this function decrypts a Velvodex VisualGroups password
        //! </summary>
        //! <param name="callingmodule">module name: the caller of the function</param>
        //! <param name="con">the opened sql connection (server, username and password)</param>
        //! <param name="password_to_decrypt">the password item that has to be decrypted
        //! </param>
        //! <param name="passwordmode">the password mode; the password is only decrypted in mode 1</param>
        //! @return a decrypted (clear) password or an empty string in case of errors
        public static string decrypt_password(string callingmodule, SqlConnection con, byte[] password_to_decrypt, int passwordmode)
        {
            // Holds the query that fetches the stored binary key used to choose between the two
            // decryption schemes.
            string sSql;
            // Stays null when the settings table has no VGKey row, which is what marks an
            // installation as old.
            byte[] vgkey;
            // Starts empty so that every path that fails, or that does not decrypt, returns an
            // empty string instead of null.
            string password_decrypted = string.Empty;
            // Progress marker written into the error log, so a logged failure shows which step was
            // reached: 1 while querying the key, 3 to 4 in the machine-bound path, 6 in the AES
            // path.
            int pos = 0;

            //* get the key from the sql database
            sSql = "select settingbinvalue from svg_ta_globalsettings where settingname = 'VGKey'";
            // Every step, including the database query, sits inside the try, so a closed
            // connection, a missing table or a failed decryption never escapes to the caller and
            // only ends in the log and an empty result.
            try
            {
                // Marks the key query; a failure here, for example on a connection that is not
                // open, is logged with pos = 1.
                pos = 1;
                // ExecuteScalar returns the first column of the first row, or null when no row
                // matches. A row whose settingbinvalue is SQL NULL comes back as DBNull, which the
                // byte[] cast rejects with an exception, so that case ends in the catch rather
                // than in the old-installation branch.
                using (SqlCommand cmd = new SqlCommand(sSql, con))
                    vgkey = (byte[])cmd.ExecuteScalar();

                // Reached only once the key lookup and cast have succeeded.
                pos = 2;
                //* old installation
                if (vgkey == null)
                {
                    // Old installations keep passwords protected with the Windows data protection
                    // API instead of a stored key.
                    pos = 3;
                    // With mode 1, the bytes are unprotected in machine scope, which works only on
                    // the machine where they were protected, and only with the same smtp_entropy
                    // value used at that time. With any other mode, the bytes are taken as they
                    // are.
                    if (passwordmode == 1)
                        password_to_decrypt = ProtectedData.Unprotect(password_to_decrypt, Service1.smtp_entropy, DataProtectionScope.LocalMachine);

                    // Reached with either the unprotected bytes from mode 1 or, for any other
                    // mode, the untouched input.
                    pos = 4;
                    // Both outcomes of the branch above are turned into text as UTF-8. A null
                    // input array throws here and is logged with pos = 4.
                    password_decrypted = Encoding.UTF8.GetString(password_to_decrypt);
                    // Marks that the old-installation path finished without error.
                    pos = 5;
                }
                else
                {
                    // A stored key means the password was encrypted with AES, and the key from the
                    // database is passed along with the smtp_entropy_reser salt.
                    pos = 6;
                    // Only mode 1 decrypts in this branch. For any other mode, password_decrypted
                    // keeps its empty initial value, so the input bytes are never returned as text
                    // here, unlike in the old-installation branch.
                    if (passwordmode == 1)
                        password_decrypted = DecryptStringFromBytes_Aes(password_to_decrypt, vgkey, smtp_entropy_reser);
                    // Marks that the AES path finished without error.
                    pos = 7;
                }
            }
            catch (Exception ex)
            {
                // The message combines the pos marker with the exception text. The exception
                // itself is swallowed, so callers can only tell that something went wrong from the
                // empty return value.
                Service1.global_log_to_file(string.Format("Error in decrypt_password (pos = {0}): {1}", pos, ex.Message), 7443L, 0L);
            }
            // Returns the clear text on success, and the empty string after any logged error or
            // when the key branch is taken with a mode other than 1.
            return password_decrypted;
        }
    }
}
