/*
 * Builds the visual-priority picker for one of the user's queues on the uservg page and saves the
 * value the user picks. create_visualpriority reads the user's queues through a stored procedure
 * and finds the queue whose id is held in subfuncinfo. It then adds a header and up to ten
 * colour-banded rows, each with a priority button and a tick image, into UpdatePanel1. Which rows
 * appear depends on rows from the query string and the offset in wheelsum1. Clicking either
 * control in a row posts back to update_visprio or update_visprio_button, which store that row's
 * number through svg_sp_setvisualpriority and arm Timer1 for a quick refresh. The file also holds
 * the page's record structs, per-language text tables, a sampled licence check and a count of a
 * user's priority-0 queue memberships.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Services;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Security.Principal;

public partial class uservg : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Per-queue record keyed by campaignid that carries two notification values and the integer
    /// critteller.
    /// </summary>
    public struct CRITERIA
    {
        public int campaignid;
        public int notifynrcrit;
        public int notifytimecrit;
        public int critteller;
    }

    /// <summary>
    /// Display settings for one queue: id and name, a visibility flag, a colour packed into one
    /// integer, and whether users may change their preferences.
    /// </summary>
    public struct SCREENQUEUE
    {
        public int campaignid;
        public string campaignname;
        public bool visible;
        public int rgbcolor;
        public bool allowuserstochangepreferences;
    }

    /// <summary>
    /// Full settings row for one queue. create_visualpriority fills only campaignid, campaignname
    /// and visualpriority from the reader, so every other field keeps its default of 0, null or
    /// false there.
    /// </summary>
    public struct FULLCRITERIA
    {
        public int campaignid;
        public string campaignname;
        public int Mode;
        public int priority;
        public int notifynrcrit;
        public int notifytimecrit;
        public int greencolourbg;
        public int greencolourfg;
        public int redcolourbg;
        public int redcolourfg;
        public int rgbcolor;
        public bool allowuserstochangepreferences;
        /// <summary>
        /// The 1-based number of the row shown as ticked. It is read from column 15 of the stored
        /// procedure result and is 5 when that column is null.
        /// </summary>
        public int visualpriority;
        public int skilllevel;
        public int callstrategy;
    }

    /// <summary>
    /// One agent-to-queue line: agent and queue ids and names, mode, priority, presence state, busy
    /// state with its display name, a packed colour, and skill level with its description.
    /// </summary>
    public struct GEBRUIKERS
    {
        public int agentid;
        public string agentname;
        public int campaignid;
        public string campaignname;
        public int mode;
        public int priority;
        public int state;
        public int busystate;
        public string statusname;
        public int rgbcolor;
        public int skilllevel;
        public string skilldescription;
    }


    /// <summary>
    /// One waiting call: queue entry id, call id, result code, caller phone and name, start time,
    /// queue name id and text, and the campaign it belongs to.
    /// </summary>
    public struct VISQUEUE
    {
        public int queueid;
        public int callid;
        public int result;
        public string phone;
        public DateTime starttime;
        public int queuenameid;
        public string queuename;
        public string calling;
        public string callingname;
        public int campaignid;
    }

    /// <summary>
    /// Same shape as VISQUEUE, with disconnectiontime added as a further timestamp per call.
    /// </summary>
    public struct MISQUEUE
    {
        public int queueid;
        public int callid;
        public int result;
        public string phone;
        public DateTime starttime;
        public int queuenameid;
        public string queuename;
        public string calling;
        public string callingname;
        public int campaignid;
        public DateTime disconnectiontime;
    }


    /// <summary>
    /// Display texts looked up by position. The language tables line up entry for entry, so a given
    /// index holds the same phrase in each language. Several entries hold HTML such as &lt;br
    /// /&gt;, &lt;b&gt; and &lt;font&gt;, and entities such as &amp;Oslash, so they only render as
    /// intended when written to the page without encoding.
    /// </summary>
    public static string[] dutch = {"Wachtrijen", "Status", "Criteria", "Gebruikers", "Naam", "Wachttijd", "Beller naam", "Telefoonnr.",
                            "Niemand in de wachtrij", "Statistieken", "Gemist", "Beantwoord", "Beantwoord", "Zelf<br />beantwoord", "Gemist", "Gemist",
                            "Zelf<br />gemist", "&Oslash<br />Spreektijd", "Mijn &Oslash<br />spreektijd", "Aantal<br />wachtenden", "&Oslash<br />Wachttijd",
                            "Beschikbare<br />gebruikers", "Servicelevel", "Alle wachtrijen", "Wachtrijcriteria", "Wachtrijcriteria", "Alarmering", "Wachtendencriterium",
                            "Wachtcriterium niet actief (Standaard)", "Tenminste", "wachtenden", "of", "Direct (Standaard)", "Na", "na", "seconden",
                            "of > x sec", "Tekst kleur, status <b>neutraal</b>", "Icoon kleur, status <b>neutraal</b>", "Tekst kleur, status <font color=\"red\">Let op!</font>",
                            "Icoon kleur, status <font color=\"red\">Let op!</font>", "Naam", "Lijn", "Vrij", "Criteria", "Tijdstip", "Geen gemiste oproepen",
                            "Beschikbaar", "Wachttijd", "Telefoonnr.", "Geen selectie", "Geselecteerde wachtrijen", "Alle wachtrijen", "Beschikbaar", "Afwezig", "Niet storen", "Uitgelogd",
                            "Tijdscriterium niet actief", "Niet actief", "Anoniem", "wachtende",
                            "Uw VisualGroups omgeving is onvoldoende gelicenseerd om gebruik te maken van de statistiekenfunctionaliteit. Upgrade naar een 'Enhanced' licentie, en probeer het opnieuw.",
                            "Gesprekslogboek", "Januari", "Februari", "Maart", "April", "Mei", "Juni", "Juli", "Augustus", "September", "Oktober", "November", "December", 
                             "Tijdscriterium", "Gespreksdistributie", "Actief (Standaard)", "Ontvang gesprekken eerst", "Ontvang gesprekken laatst", "Niet actief", "Gespreksinformatie",
                             "Passief", "Bezet", "Eerst", "Laatst", "Wachtcriterium niet actief", "Direct", "Actief",
                            "Deze gebruiker is niet gelicenseerd om gebruik te maken van de VisualGroups functionaliteit. Licenseer deze gebruiker, en probeer het opnieuw.",
                            "Deze gebruiker kan geen gebruik maken van VisualGroups, omdat de limiet van de gebruikerslicenties is bereikt. Verhoog het aantal gebruikerslicenties of controleer of het de gebruikerslicenties beschikbaar zijn. ",
                            "Nabewerkingtijd", "Nabewerkingtijd actief", "Nabewerkingtijd inactief", "Categoriseer uw gesprek",
                            "Opslaan en stop nabewerkingstijd", "Visuele prioriteit", "Prioriteit", "Eerste in lijst", "Opslaan",
                            "Skill level", "You are exceeding standard wrap-up time", "Hero", "Expert", "Senior", "Junior"

                            };

    /// <summary>
    /// English table. For example, index 23 is "All queues", 96 is "Visual priority" and 97 is
    /// "Priority". create_visualpriority asks get_tekst for exactly these positions, so inserting
    /// an entry anywhere before them shifts every later index in every table.
    /// </summary>
    public static string[] english = {"Queues", "Status", "Criteria", "Users", "Name", "Waiting time", "Caller name", "Phone",
                            "No waiting callers", "Statistics", "Missed", "Answered", "Answered", "Answered<br />by me", "Missed", "Missed",
                            "Missed<br />by me", "&Oslash<br />Talk time", "My &Oslash<br />talk time", "Callers<br />waiting", "&Oslash<br />Waiting time",
                            "Available<br />users", "Service level", "All queues", "Queue criteria", "Queue criteria", "Notification", "Quantity criterion",
                            "No active quantity criterion (Default)", "At least", "waiting", "or", "Immediately (Default)", "After", "after",
                            "seconds", "or > x sec", "Text colour, status <b>normal</b>", "Icon colour, status <b>normal</b>", "Text colour, status <font color=\"red\">Heads up!</font>",
                            "Icon colour, status <font color=\"red\">Heads up!</font>", "Name", "Line", "Idle", "Criteria", "Time", "No missed calls",
                            "Idle", "Waiting time", "Phone number", "No selection", "Selected queues", "All queues", "Available", "Away", "Do Not Disturb", "Logged out",
                            "No active time criterion", "Inactive", "Anonymous", "waiting",
                            "You are not sufficiently licensed to use the VisualGroups statistics functionality. Please upgrade to the Enhanced license and try again.",
                            "Call Journal", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December", 
                             "Time criterion", "Call dispatch", "Active (Default)", "Receive calls first", "Receive calls last", "Not active", "Caller information",
                             "Passive", "Busy", "First", "Last", "No active quantity criterion", "Immediately", "Active",
                            "No license available for this user. Please assign the appropriate license and try again.",
                            "User license limit reached. Please make sure that a license is available and order additional licenses if necessary.",
                            "Wrap-up time", "Wrap-up time active", "Wrap-up time inactive", "Categorize your call",
                            "Save and stop wrap-up time", "Visual priority", "Priority", "First in list", "Save", "Skill level",
                            "You are exceeding standard wrap-up time", "Hero", "Expert", "Senior", "Junior"
                            };

    /// <summary>
    /// German table, kept position for position in step with the other language tables.
    /// </summary>
    public static string[] deutsch = {"Warteschlangen", "Status", "Kriterien", "Benutzer", "Name", "Wartezeit", "Anrufername", "Rufnummer",
                            "Keine wartenden Anrufer", "Statistiken", "Verpasst", "Angenommen", "Angenommen", "Persönlich<br />angenommen", "Verpasst", "Verpasst",
                            "Persönlich<br />verpasst", "&Oslash<br />Sprechzeit", "Meine &Oslash<br />Sprechzeit", "Wartende<br />Anrufer", "&Oslash<br />Wartezeit",
                            "Verfü\u0081gbare<br />Benutzer", "Servicelevel", "Alle Warteschlangen", "Warteschlangenkriterien", "Warteschlangenkriterien", "Benachrichtigung", "Mengenkriterium",
                            "Kein Mengenkriterium aktiv (Standard)", "Mindestens", "wartend", "oder", "Sofort (Standard)", "Nach", "nach", "Sekunden",
                            "oder > x sek", "Textfarbe, Status <b>standard</b>", "Symbolfarbe, Status <b>standard</b>", "Textfarbe, Status <font color=\"red\">Achtung!</font>",
                            "Symbolfarbe, Status <font color=\"red\">Achtung!</font>", "Name", "Leitung", "Frei", "Kriterien", "Zeit", "Keine verpassten Anrufe",
                            "Frei", "Wartezeit", "Rufnunmmer", "Keine Auswahl", "Ausgewählte Warteschlangen", "Alle Warteschlangen", "Erreichbar", "Abwesend", "Nicht stören", "Abgemeldet",
                            "Kein Zeitkriterium aktiv", "Nicht aktiv", "Anonym", "wartend",
                            "Die VisualGroups-Statistikfunktion steht Ihnen mit Ihrer aktuellen Lizenz nicht zur Verfü\u0081gung. Erweitern Sie Ihre Lizenz auf VisualGroups Enhanced und versuchen Sie es erneut.",
                            "Rufjournal", "Januar", "Februar", "März", "April", "Mai", "Juni", "Juli", "August", "September", "Oktober", "November", "Dezember",
                            "Zeitkriterium", "Anrufverteilung", "Aktiv (Standard)", "Anrufe zuerst empfangen", "Anrufe zuletzt empfangen", "Nicht aktiv", "Anrufinformationen",
                             "Passiv", "Besetzt", "Zuerst", "Zuletzt", "Kein Mengenkriterium aktiv", "Sofort", "Aktiv",
                            "Für den ausgewählten Nutzer ist keine VisualGroups Lizenz verfügbar. Bitte weisen Sie die entsprechende Lizenz zu und versuchen Sie es erneut.",
                            "Das Limit an Benutzerlizenzen ist erreicht. Bitte stellen Sie sicher, dass eine Lizenz verfügbar ist und erwerben Sie bei Bedarf zusätzliche Lizenzen.",
                            "Nachbearbeitungszeit", "Nachbearbeitungszeit aktiv", "Nachbearbeitungszeit inaktiv", "Kategorisieren Sie Ihr Gespräch",
                            "Speichern und Nachbearbeitungszeit stoppen", "Visuelle Priorität", "Priorität", "Erster in Liste", "Speichern",
                            "Skill-Level", "You are exceeding standard wrap-up time", "Hero", "Expert", "Senior", "Junior"
                            };

    /// <summary>
    /// French table, kept position for position in step with the other language tables.
    /// </summary>
    public static string[] francais = {"Files d'attente", "Statut", "Critère", "Utilisateurs", "Nom", "Temps", "Nom de l’appelant", "Numéro de téléph",
                            "Pas d'appelants en attentes", "Statistiques", "Manqué", "Répondu", "Répondu", "Répondu<br />par moi", "Manqué", "Manqué",
                            "Manqué<br />par moi", "&Oslash Temps<br />de parole", "Mon &Oslash<br />temps", "Interlocuteurs<br />en attente", "&Oslash Temps<br />d'attente",
                            "Utilisateurs<br />disponibles", "Niveau de service", "Toutes les files d'attente", "Critère de file", "Critère de file", "Notification", "Critère de quantité",
                            "Pas de critère de quantité (Défaut)", "Au moins", "en attente", "ou", "Immédiatement (Défaut)", "Après", "après", "secondes",
                            "ou > x sec", "Couleur de texte, statut <b>normal</b>", "Couleur d'icône, statut <b>normal</b>", "Couleur de texte, statut <font color=\"red\">Heads up!</font>",
                            "Couleur d'icône, statut <font color=\"red\">Heads up!</font>", "Nom", "Ligne", "Au repos", "Critère", "Heure", "Pas d'appels manqués", 
                            "Au repos", "Temps", "Numéro de téléphone", "Pas de sélection", "Files d'attente sélectionnées", "Toutes les files d'attente", "Disponible", "Absent", "Ne pas déranger", "Déconnecté",
                            "Pas de critère de temps", "Inactif", "Anonyme", "en attente",
                            "Vous ne disposez pas de la licence suffisante pour utiliser la fonction de statistiques VisualGroups. Veuillez mettre à niveau votre licence et recommencer.",
                            "Journal d. appels", "Janvier", "Février", "Mars", "Avril", "Mai", "Juin", "Juillet", "Août", "Septembre", "Octobre", "Novembre", "Décembre",
                             "Critère de temps", "Répartition des appels", "Actif (Défaut)", "Recevoir d'abord les appels", "Recevoir \u00A0appels en dernier", "Non actif", "Information de l’appelant",
                             "Passif", "Occupé", "D'abord", "Finalement", "Pas de critère de quantité", "Immédiatement", "Actif",
                            "Il n'y a pas de licence VisualGroups disponible pour l'utilisateur sélectionné. Veuillez attribuer la licence appropriée et réessayer.",
                            "La limite des licences d'utilisation a été atteinte. Veuillez vous assurer qu'une licence est disponible et acheter des licences supplémentaires si nécessaire.",
                            "Post-traitement", "Post-traitement actif", "Post-traitement inactif", "Catégorisez votre appel",
                            "Sauvegarder et arrêter le temps de post-traitement", "Priorité visuelle", "Priorité", "Primo in linea",
                            "Sauvegarder", "Niveau de skill", "You are exceeding standard wrap-up time", "Hero", "Expert", "Senior", "Junior"
                            };

    /// <summary>
    /// Italian table, kept position for position in step with the other language tables.
    /// </summary>
    public static string[] italiano = {"Code", "Stato", "Criteri", "Utenti", "Nome", "Tempo", "Nome chiamante", "Numero di tel",
                            "Nessun chiamante in attesa", "Statistiche", "Perse", "Risposte", "Risposte", "Risposte<br />da me", "Perse", "Perse",
                            "Perse<br />da me", "&Oslash Durata<br />conversazione", "Mi &Oslash<br />durata", "Chiamanti<br />in attesa", "&Oslash Tempo<br />di attesa",
                            "Utenti<br />disponibili", "Livello servizio", "Tutte le code", "Criterio coda", "Criterio coda", "Notifica", "Criterio quantità",
                            "Nessun criterio quantità (Standard)", "Almeno", "in attesa", "o", "Immediatamente (Standard)", "Dopo", "dopo", "secondi",
                            "o > x sec", "Colore testo, stato <b>normale</b>", "Colore icona, stato <b>normale</b>", "Colore testo, stato <colore font=\"rosso\">Heads up!</font>",
                            "Colore icona, stato <colore font=\"rosso\">Heads up!</font>", "Nome", "Linea", "Libera", "Criteri", "Ora", "Nessuna chiamata persa",
                            "Libera", "Tempo", "Numero di telefono", "Nessuna selezione", "Code selezionate", "Tutte le code", "Disponibile", "Assente", "Non disturbare", "Non connesso",
                            "Nessun criterio temporale", "Inattivo", "Anonimo", "in attesa",
                            "Lei non dispone della licenza per usare la funzione statistica di VisualGroups. Prego aggiornare la licenza e riprovare.",
                            "Diario chiamate", "Gennaio", "Febbraio", "Marzo", "Aprile", "Maggio", "Giugno", "Luglio", "Agosto", "Settembre", "Ottobre", "Novembre", "Dicembre",
                             "Criterio temporale", "Invio di chiamata", "Attivo (Standard)", "Ricevi prima le chiamate", "Chiamate ricevute per ultime", "Non attivo", "Informatione chiamante",
                             "Passivo", "Occupato", "Iniziale", "Alla fine", "Nessun criterio quantità", "Immediatamente", "Attivo",
                            "Non esiste una licenza VisualGroups disponibile per l'utente selezionato. Assegnare la licenza appropriata e riprovare.",
                            "Il limite delle licenze utente è stato raggiunto. Assicurati che sia disponibile una licenza e acquista licenze aggiuntive se necessario.",
                            "Post-elaborazione", "Post-elaborazione attivo", "Post-elaborazione inattivo", "Categorizza la tua chiamata",
                            "Salvare e fermare il tempo di post-elaborazione", "Priorità visiva", "Priorità", "Premier en ligne", "Salva", "Livello di skill",
                            "You are exceeding standard wrap-up time", "Hero", "Expert", "Senior", "Junior"
                            };

    /// <summary>
    /// Adds the visual-priority screen for the queue in subfuncinfo to UpdatePanel1. It puts a
    /// header first, then one colour-banded row per priority, each with a button and a tick image
    /// wired to the save handlers. The row controls must be created again on the postback that
    /// carries a click; otherwise their Click handlers do not run. Any exception is logged and ends
    /// the drawing, and controls already added stay on the page.
    /// </summary>
    private void create_visualpriority()
    {
        int i = 0;
        int current_start = 0;

        // One connection string serves both the queue query here and the writes in the two save
        // handlers.
        string userconnectionstring = VGglobal.get_registry_generalconnectionstring("user");

        int rows;
        try
        {
            // A missing rows parameter is null, which Convert.ToInt32 turns into 0 and the floor
            // below lifts to 7. A non-numeric value throws and lands on 7 in the catch.
            rows = Convert.ToInt32(Request.QueryString["rows"]);
        }
        catch (Exception)
        {
            rows = 7;
        }
        // Seven is the smallest page height. With rows = 7 the ten priorities split into a page of
        // 7 and a page of 3.
        if (rows < 7) rows = 7;

        try
        {
            // One entry per selectable queue of the current user, built from the stored procedure
            // result below.
            List<FULLCRITERIA> queuenames = new List<FULLCRITERIA>();
            using (SqlConnection userconn = new SqlConnection(userconnectionstring))
            {
                userconn.Open();

                /* retrieve all possible queuenames from DB */
                using (SqlCommand cmd = new SqlCommand("svg_sp_getqueuesforusers", userconn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Parameters are typed afterwards by position, so the order of the
                    // AddWithValue calls fixes which index each one gets.
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[0].Direction = ParameterDirection.Input;
                    // Columns are read by position: 0 is the queue id, 1 the queue name and 15 the
                    // stored visual priority. Changing the procedure's column order changes what
                    // lands in each field.
                    SqlDataReader rdr = cmd.ExecuteReader();
                    if (rdr.Read())
                    {
                        do
                        {
                            FULLCRITERIA rec;
                            // The first result row is treated on its own: its columns 0, 2 and 3
                            // are read and the values dropped, and it is not added to queuenames.
                            // Only the second row onward becomes a queue that subfuncinfo can
                            // match.
                            if (i == 0)
                            {
                                if (!rdr.IsDBNull(0)) rdr.GetInt32(0);
                                if (!rdr.IsDBNull(2)) rdr.GetInt32(2);
                                if (!rdr.IsDBNull(3)) rdr.GetInt32(3);
                            }
                            else
                            {
                                rec = new FULLCRITERIA();
                                // A null id becomes 0, which is the same value that means "all
                                // queues" when compared with subfuncinfo below.
                                if (rdr.IsDBNull(0)) rec.campaignid = 0; else rec.campaignid = rdr.GetInt32(0);                // campaignid
                                if (rdr.IsDBNull(1)) rec.campaignname = String.Empty; else rec.campaignname = rdr.GetString(1);      // campaignname
                                if (rdr.IsDBNull(15)) rec.visualpriority = 5; else rec.visualpriority = rdr.GetInt32(15);                // visualpriority
                                queuenames.Add(rec);
                            }
                            // i counts every row, including the first. The loops further down
                            // reuse i as a fresh counter.
                            i++;
                        } while (rdr.Read());
                    }
                    rdr.Close();
                }

                current_start = 0;
                // Index of the queue in queuenames that matches subfuncinfo; -1 while none has
                // matched.
                int zoekelement = -1;
                // campaignid 0 means no single queue is chosen, and the header then shows the "all
                // queues" text. A non-numeric subfuncinfo throws and lands in the outer catch.
                int campaignid = Convert.ToInt32(this.subfuncinfo.Text);

                // The loop does not stop at the first hit. If the same campaignid appears more
                // than once, the last one wins.
                for (i = 0; i < queuenames.Count; i++)
                    if (campaignid == queuenames[i].campaignid)
                        zoekelement = i;

                // Stays -1 for "all queues". No row number equals -1, so no tick is shown in that
                // case.
                int visualpriority_for_queue = -1;
                // When campaignid is not 0 and no row matched, zoekelement is still -1 and this index
                // throws. The outer catch then swallows it and the page gets no rows at all.
                if (campaignid != 0) visualpriority_for_queue = queuenames[zoekelement].visualpriority;                

                // An empty label styled as a header block, placed before the title label.
                Label label = new Label();
                label.Text = "";
                label.EnableViewState = false;
                label.CssClass = "leftblock , height18pad , padwidthtotal2init , backcolorheader";
                this.UpdatePanel1.ContentTemplateContainer.Controls.Add(label);

                label = new Label();

                // The title is either the "all queues" text or the matched queue's name, followed
                // by " - " and the visual-priority text.
                if (campaignid == 0) 
                    label.Text = this.get_tekst(23) + " - " + this.get_tekst(96);
                else
                    label.Text = queuenames[zoekelement].campaignname + " - " + this.get_tekst(96);

                label.EnableViewState = false;
                label.CssClass = "leftblock , height18pad , padwidthtotal2 , backcolorheader";
                this.UpdatePanel1.ContentTemplateContainer.Controls.Add(label);

                // A zero-sized block, a coloured strip and another zero-sized block separate the
                // header from the rows.
                Panel newpanel1 = new Panel();
                newpanel1.CssClass = "bothblock , height0 , width0";
                newpanel1.EnableViewState = false;
                this.UpdatePanel1.ContentTemplateContainer.Controls.Add(newpanel1);

                Panel newpanel2 = new Panel();
                newpanel2.CssClass = "normalblock , height9 , width72, backcolorredeven ";
                newpanel2.EnableViewState = false;
                this.UpdatePanel1.ContentTemplateContainer.Controls.Add(newpanel2);

                Panel newpanel3 = new Panel();
                newpanel3.CssClass = "bothblock , height0 , width0";
                newpanel3.EnableViewState = false;
                this.UpdatePanel1.ContentTemplateContainer.Controls.Add(newpanel3);

                // maxoffset is 0 here, so the check below caps every offset above 1 at 1.
                int maxoffset = 0;

                // Zoekelement stays -1 when the queue in subfuncinfo is absent from the stored
                // procedure's result, so nothing is drawn unless the queue was found or campaignid is
                // 0.
                if (zoekelement >= 0 || campaignid == 0)
                {
                    // A stored offset in wheelsum1 decides the page before the queue's priority
                    // does. "3" is capped to 1 and written back, and "0" keeps the first page. A
                    // negative number passes through and, being nonzero, shows the second page.
                    // Non-numeric text is swallowed and leaves current_start at 0.
                    if (this.wheelsum1.Text.Length > 0)
                    { 
                        try
                        {
                            Int32 currentoffset = Convert.ToInt32(this.wheelsum1.Text);
                            if (currentoffset > maxoffset + 1)
                            {
                                currentoffset = maxoffset + 1;        /* grenslijn */
                                this.wheelsum1.Text = Convert.ToString(currentoffset);
                                current_start = currentoffset;
                            }
                            else current_start = currentoffset;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (campaignid != 0 && visualpriority_for_queue > rows)
                    {
                        current_start = 1;
                    }

                    // Current_start 0 draws rows 0..rows-1, labelled 1..rows, at most the 10
                    // priorities; otherwise it draws indexes rows..9, labelled rows+1..10. Because
                    // rows is never below 7, the second page holds at most three entries (rows=7
                    // gives priorities 8, 9 and 10) and is empty once rows reaches 10.
                    for (i = (current_start == 0 ? 0 : rows); i < (current_start == 0 ? Math.Min(rows, 10) : 10); i++)
                    {
                        Label colorcell = new Label();
                        colorcell.Text = "";

                        colorcell.EnableViewState = false;

                        // The background class cycles through seven colours by index, so index 7
                        // (priority 8) reuses backcolor1. The cell, button and tick box of one row
                        // always get the same colour number.
                        switch (i % 7)
                        {
                            case 0: colorcell.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor1"; break;
                            case 1: colorcell.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor2"; break;
                            case 2: colorcell.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor3"; break;
                            case 3: colorcell.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor4"; break;
                            case 4: colorcell.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor5"; break;
                            case 5: colorcell.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor6"; break;
                            case 6: colorcell.CssClass = "leftblock , height18 , padwidthtotalinit , backcolor7"; break;
                        }
                        this.UpdatePanel1.ContentTemplateContainer.Controls.Add(colorcell);


                        Button prioritybutton = new Button();

                        // The label is the priority text plus the 1-based row number. For example,
                        // i = 2 reads as text 97 followed by " 3".
                        prioritybutton.Text = get_tekst(97) + " " + Convert.ToString(i + 1);
                        prioritybutton.EnableViewState = false;
                        switch (i % 7)
                        {
                            case 0: prioritybutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor1"; break;
                            case 1: prioritybutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor2"; break;
                            case 2: prioritybutton.CssClass = "leftblock , height18 , padwidthtotal ,  backcolor3"; break;
                            case 3: prioritybutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor4"; break;
                            case 4: prioritybutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor5"; break;
                            case 5: prioritybutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor6"; break;
                            case 6: prioritybutton.CssClass = "leftblock , height18 , padwidthtotal , backcolor7"; break;
                        }
                        // The "vprl_" prefix is five characters long, and update_visprio_button
                        // strips it with Substring(5) to get the number back. The prefix length
                        // and that call must change together.
                        prioritybutton.ID = "vprl_" + Convert.ToString(i + 1);
                        // The button and the tick box of a row store the same value; only the
                        // handler that runs differs.
                        prioritybutton.Click += new EventHandler(update_visprio_button);
                        this.UpdatePanel1.ContentTemplateContainer.Controls.Add(prioritybutton);

                        ImageButton tickbox = new ImageButton();

                        // Only the row whose 1-based number equals the stored priority gets the
                        // ticked image. When campaignid is 0 the value stays -1 and no row is ticked.
                        if ((i + 1) == visualpriority_for_queue)
                            tickbox.ImageUrl = "images\\Vink_AAN_500.png";
                        else
                            tickbox.ImageUrl = "images\\Vink_UIT_500.png";

                        // Same five-character prefix rule as the button. update_visprio reads the
                        // number back with Substring(5).
                        tickbox.ID = "vpri_" + Convert.ToString((i + 1));
                        switch (i % 7)
                        {
                            case 0: tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor1"; break;
                            case 1: tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor2"; break;
                            case 2: tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor3"; break;
                            case 3: tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor4"; break;
                            case 4: tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor5"; break;
                            case 5: tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor6"; break;
                            case 6: tickbox.CssClass = "leftblock , height18 , padwidthtotalvinkje , backcolor7"; break;
                        }
                        // update_visprio receives this ImageButton as sender and uses its ID to
                        // know which priority was clicked.
                        tickbox.Click += new ImageClickEventHandler(update_visprio);
                        this.UpdatePanel1.ContentTemplateContainer.Controls.Add(tickbox);

                        // A zero-sized block closes each row before the next one starts.
                        Panel newpanel = new Panel();
                        newpanel.CssClass = "bothblock , height0 , width0";
                        newpanel.EnableViewState = false;
                        this.UpdatePanel1.ContentTemplateContainer.Controls.Add(newpanel);
                    }
                    // The first argument passed to create_empty_longrows is 0 on the first page
                    // when rows < 10, and rows - 10 when rows >= 10 (rows = 12 gives 2). On the
                    // second page it is 2 * rows - 10 (rows = 7 gives 4). For rows from 7 to 10,
                    // the rows drawn plus this number always equal rows: for example 7 + 0 on the
                    // first page and 3 + 4 on the second.
                    if (current_start == 0)
                    {
                        if (rows < 10) create_empty_longrows(0, false, true, -1, true, rows);
                        else create_empty_longrows(rows - 10, false, false, -1, true, rows);

                    }
                    else create_empty_longrows(2 * rows - 10, true, false, -1, true, rows);
                }

            }
        }
        catch (Exception exc)
        {
            // Any error, whether from the database, from parsing subfuncinfo or from an index
            // lookup, ends up here with log code 1032. The page keeps whatever was added before
            // it.
            VGglobal.global_log_to_file("user", string.Format("Error in create_visualpriority {0}", exc.Message), 1032, 0);
        }


    }

    /// <summary>
    /// Click handler for a row's tick image. It takes the queue id from subfuncinfo and the
    /// priority from the clicked control's ID, for example "vpri_4" gives 4, and saves them for the
    /// current user.
    /// </summary>
    private void update_visprio(object sender, EventArgs e)
    {
        string userconnectionstring = VGglobal.get_registry_generalconnectionstring("user");

        ImageButton tickbox = (ImageButton)sender;
        try
        {
            // A non-numeric subfuncinfo or ID throws here, before any database call, and is only
            // logged below.
            int queuenameid = Convert.ToInt32(subfuncinfo.Text);
            int visualpriority = Convert.ToInt32(tickbox.ID.Substring(5));
            // This trace line and the one in update_visprio_button carry different codes (99989
            // and 99988), so the log shows which control triggered the save.
            VGglobal.global_log_to_file("user", string.Format("update_visprio queuenameid {0} and vispriority {1} and user {2} ", queuenameid, visualpriority, get_userid()), 99989, 4);
            using (SqlConnection userconn = new SqlConnection(userconnectionstring))
            {
                userconn.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_setvisualpriority", userconn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Three integer inputs are set by position: 0 is the user, 1 the queue and 2
                    // the new priority. Reordering the AddWithValue calls would mismatch these
                    // indexes.
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[0].Direction = ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@queuenameid", queuenameid);
                    cmd.Parameters[1].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[1].Direction = ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@value", visualpriority);
                    cmd.Parameters[2].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[2].Direction = ParameterDirection.Input;
                    // The stored procedure receives the value unchanged. Only numbers 1 to 10 can
                    // come from the controls built above.
                    cmd.ExecuteNonQuery();
                }
            }


            // Only the last three digits of the function code are kept, so 1005 becomes 5 and 42
            // stays 42. It is written back before the refresh so the next render uses the reduced
            // code.
            int huidigefunctie = Convert.ToInt32(HiddenFieldfunction.Text); /* herinitialiseer huidige functie */
            huidigefunctie = huidigefunctie % 1000;
            HiddenFieldfunction.Text = Convert.ToString(huidigefunctie);
            huidigefunctie = huidigefunctie % 1000;
            // Asks for UpdatePanel4 to be re-rendered in this partial-page response.
            UpdatePanel4.Update();
            // Arms Timer1 to fire after 100 milliseconds, which triggers another postback shortly
            // after the save.
            Timer1.Interval = 100;
            Timer1.Enabled = true;
        }
        catch (Exception exc)
        {
            // Parse, database and conversion errors all end here with code 1058. In that case the
            // function code is not reset and the timer is not armed.
            string logtext = string.Format("error in update_visprio: {0} ", exc.Message);
            VGglobal.global_log_to_file("user", logtext, 1058);
        }
    }

    /// <summary>
    /// Click handler for a row's priority button. It follows the same steps as update_visprio: the
    /// queue comes from subfuncinfo, the number from the "vprl_" ID, the value is saved via
    /// svg_sp_setvisualpriority, and the page is refreshed the same way.
    /// </summary>
    private void update_visprio_button(object sender, EventArgs e)
    {
        string userconnectionstring = VGglobal.get_registry_generalconnectionstring("user");

        Button button = (Button)sender;
        try
        {
            int queuenameid = Convert.ToInt32(subfuncinfo.Text);
            // "vprl_7" gives 7. This relies on the five-character prefix set in
            // create_visualpriority.
            int visualpriority = Convert.ToInt32(button.ID.Substring(5));
            VGglobal.global_log_to_file("user", string.Format("update_visprio_button queuenameid {0} and vispriority {1} and user {2} ", queuenameid, visualpriority, get_userid()), 99988, 4);
            using (SqlConnection userconn = new SqlConnection(userconnectionstring))
            {
                userconn.Open();
                using (SqlCommand cmd = new SqlCommand("svg_sp_setvisualpriority", userconn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@userid", get_userid());
                    cmd.Parameters[0].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[0].Direction = ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@queuenameid", queuenameid);
                    cmd.Parameters[1].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[1].Direction = ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@value", visualpriority);
                    cmd.Parameters[2].SqlDbType = SqlDbType.Int;
                    cmd.Parameters[2].Direction = ParameterDirection.Input;
                    cmd.ExecuteNonQuery();
                }
            }



            // Same reduction as in update_visprio: 2003 becomes 3 before UpdatePanel4 and Timer1
            // refresh the page.
            int huidigefunctie = Convert.ToInt32(HiddenFieldfunction.Text); /* herinitialiseer huidige functie */
            huidigefunctie = huidigefunctie % 1000;
            HiddenFieldfunction.Text = Convert.ToString(huidigefunctie);
            huidigefunctie = huidigefunctie % 1000;
            UpdatePanel4.Update();
            Timer1.Interval = 100;
            Timer1.Enabled = true;
        }
        catch (Exception exc)
        {
            // Uses log code 1059, so failures from the button and from the tick image can be told
            // apart.
            string logtext = string.Format("error in update_visprio_button: {0} ", exc.Message);
            VGglobal.global_log_to_file("user", logtext, 1059);
        }
    }


    /// <summary>
    /// Decides whether the current user may use the screen. licensesystem is returned as -1 unless
    /// the full licence lookup runs, in which case it carries the value from get_licenses_glob.
    /// </summary>
    private bool testlicense (bool primaryscreen, bool alwayscheck, out int licensesystem)
    {
        int user_id = -1;
        int TLanguage = 0;
        int licensestatus = 0;

        licensesystem = -1;
        bool EnhancedOnly = false; // geen enhanced licentie aanwezig
        bool available = false;   // maar evt wel beschikbaar
        bool checked2 = false;

        // Millisecond runs from 0 to 999, and % 900 equals 37 only at 37 and 937. So without
        // alwayscheck, about two calls in a thousand do the full check, and the rest return true
        // at once without touching the licence data.
        if (DateTime.Now.Millisecond % 900 != 37 && !alwayscheck) available = true; // check whether something happened occasionally
        else
        {
            user_id = (int)get_userid();
            // Fills EnhancedOnly, TLanguage, licensestatus and licensesystem by reference for the
            // user id.
            VGglobal.get_licenses_glob("user", 1, user_id, ref EnhancedOnly, ref TLanguage, ref licensestatus, ref licensesystem); /* for multihomed */
            checked2 = true;

            if (primaryscreen) // availability which functions primary screen not other screen
            {
                // licensesystem 0 allows use outright. System 1 needs TLanguage or licensestatus
                // above zero. Systems 2 to 4 also need a free seat. Any other value leaves
                // available false.
                if (licensesystem == 0)
                    available = true;
                if (licensesystem == 1)
                    if (TLanguage > 0 || licensestatus > 0)
                        available = true;
                if (licensesystem == 2 || licensesystem == 3 || licensesystem == 4)
                    if (TLanguage > 0 || licensestatus > 0)
                    {
                        /* controleer maximum gebruikerslimiet in VB2 */
                        string userconnectionstring = VGglobal.get_registry_generalconnectionstring("user");
                        string lc_dummy = "";

                        int users_available = 0;
                        using (SqlConnection userconn = new SqlConnection(userconnectionstring))
                        {
                            userconn.Open();
                            // Counts active users whose id is at most this user's, which gives the
                            // user's position among active users ordered by id.
                            lc_dummy = "select count(*) from svg_ta_users where userid <= @userid and active = 1";
                            using (SqlCommand cmd = new SqlCommand(lc_dummy, userconn))
                            {
                                cmd.Parameters.AddWithValue("@userid", user_id);
                                VGglobal.global_log_to_file("user", lc_dummy, 344, 4);
                                // The cast to int relies on count(*) returning an int scalar.
                                users_available = (int)cmd.ExecuteScalar();
                            }
                        }
                        /* enough users avaialble */
                        if (users_available <= licensestatus + TLanguage)
                            available = true;
                    }
                    else available = false;
            }

            else if (EnhancedOnly) available = true;                                      //  niet van toepassing bij thin client ouwe lincentie
        }

        // checked2 records whether the full lookup ran, so a true result can be traced to either
        // the sampling shortcut or a real check.
        VGglobal.global_log_to_file("user", string.Format("Result testlicense {0} (primaryscreen {1} always check {2} checked {3} cur_userid {4}", available, primaryscreen, alwayscheck, checked2, user_id), 1064, 4);

        return available;
    }

    /// <summary>
    /// Returns how many svg_ta_queuemembers rows for userid have priority 0. It returns 0 when the
    /// query is not run or fails.
    /// </summary>
    private int get_inactive_count_for_user(long userid)
    {
        int inactive_count=0;
        string lc_dummy = String.Empty;

        // The query runs only when the four hidden fields all hold text and HiddenField0D is
        // neither "0" nor "-1". Otherwise 0 is returned without opening a connection.
        if (HiddenField0A.Text.Length > 0 && HiddenField0B.Text.Length > 0 && HiddenField0C.Text.Length > 0 && HiddenField0D.Text.Length > 0 && HiddenField0D.Text != "0" && HiddenField0D.Text != "-1")
        {
            try
            {
                string userconnectionstring = VGglobal.get_registry_generalconnectionstring("user");
                lc_dummy = "select count(*) from svg_ta_queuemembers where " +
                                              " [priority] = 0 and " +
                                              " [userid] = @userid";
                VGglobal.global_log_to_file("user", String.Format("Executestring: {0}", lc_dummy), 557, 4);

                using (SqlConnection userconn = new SqlConnection(userconnectionstring))
                {
                    userconn.Open();
                    using (SqlCommand cmd = new SqlCommand(lc_dummy, userconn))
                    {
                        cmd.Parameters.AddWithValue("@userid", userid);
                        // Convert.ToInt32 turns the count(*) scalar into the result.
                        inactive_count = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception exc)
            {
                // The query text and the error message are logged separately under code 67, and
                // inactive_count keeps its starting value of 0.
                VGglobal.global_log_to_file("user", lc_dummy, 67);
                VGglobal.global_log_to_file("user", String.Format("Error in determining priority = 0:  {0}", exc.Message), 67);
            }
        }
        return inactive_count;
    }
    public static void add_category_buttons()
    {
    }
}
