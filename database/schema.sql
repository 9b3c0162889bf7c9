-- Schema of the VisualGroups database used by the reporting service (EvvaNia) and the web
-- pages (VisualGroupsWeb): tables, example settings and the svg_sp_* procedures they call.
--
-- svg_ta_queue.result: 0 waiting, 1 call-back proposal, 2 offered to an agent (deactivated),
-- 11 missed (caller hung up), 12 missed (left by special routing), 13/14 the same after the
-- missed call was handled, 20 connected.  specialrouting: the routing reason svg_sp_waitforuser
-- returned (1 no agent, 2 maximum waiting time exceeded).
-- svg_ta_queuemembers.mode: bit 0 set = queue hidden in the visible queue, (mode % 100) / 2 =
-- quantity criterion (at least n waiting), mode / 100 = time criterion (2..6 = the seconds of
-- globalsettings timecriterion2..6); [priority]: call dispatch 3 first, 5 active, 7 last, 0 not active.

CREATE TABLE dbo.svg_ta_globalsettings (
    settingid int IDENTITY(1,1) PRIMARY KEY,
    settingname nvarchar(100) NOT NULL,
    settingvalue nvarchar(255) NULL,
    settingbinvalue varbinary(512) NULL
)
GO

CREATE TABLE dbo.svg_ta_reportdefinitions (
    reportid int IDENTITY(1,1) PRIMARY KEY,
    name nvarchar(255) NULL,
    frequencytype int NULL,
    frequencydaysofweek int NULL,
    frequencyexecutiontime datetime NULL,
    reportdatetype int NULL,
    torecipients nvarchar(max) NULL,
    ccrecipients nvarchar(max) NULL,
    bccrecipients nvarchar(max) NULL,
    subject nvarchar(255) NULL,
    body nvarchar(max) NULL,
    htmllayout bit NULL,
    importance bit NULL,
    readconfirmation bit NULL,
    attachments nvarchar(max) NULL,
    hiddenattachments nvarchar(max) NULL,
    smtpconfigurationid int NULL,
    language int NULL,
    starttime_officehours datetime NULL,
    endtime_officehours datetime NULL,
    interval_in_minutes int NULL
)
GO

CREATE TABLE dbo.svg_ta_reportlogs (
    reportlogid int IDENTITY(1,1) PRIMARY KEY,
    reportid int NOT NULL,
    executiondatetime datetime NOT NULL DEFAULT (getdate()),
    reportdate datetime NULL
)
GO

-- processed NULL = pending (service requests()); request is "d-m-yyyy[ - d-m-yyyy]"
CREATE TABLE dbo.svg_ta_reportrequests (
    reportrequestid int IDENTITY(1,1) PRIMARY KEY,
    reportid int NOT NULL,
    request nvarchar(100) NULL,
    processed datetime NULL,
    requestdate datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE dbo.svg_ta_templateemailbodies (
    templateemailbodyid int IDENTITY(1,1) PRIMARY KEY,
    language int NOT NULL,
    emailsubject nvarchar(255) NULL,
    emailbody nvarchar(max) NULL,
    emailpictures nvarchar(max) NULL
)
GO

-- The service's insert sets none of status, tries, startdatetime, creationdatetime.
CREATE TABLE dbo.svg_ta_smtpmails (
    smtpmailid int IDENTITY(1,1) PRIMARY KEY,
    smtpconfigurationid int NOT NULL,
    [from] nvarchar(255) NULL,
    [to] nvarchar(max) NULL,
    cc nvarchar(max) NULL,
    bcc nvarchar(max) NULL,
    subject nvarchar(255) NULL,
    body nvarchar(max) NULL,
    attachments nvarchar(max) NULL,
    hiddenattachments nvarchar(max) NULL,
    isbodyhtml bit NOT NULL DEFAULT 0,
    status int NOT NULL DEFAULT 0,
    tries int NOT NULL DEFAULT 0,
    startdatetime datetime NOT NULL DEFAULT (getdate()),
    statusdatetime datetime NULL,
    creationdatetime datetime NOT NULL DEFAULT (getdate())
)
GO

-- password: varbinary(n), its DATALENGTH is read as int
CREATE TABLE dbo.svg_ta_smtpconfigurations (
    smtpconfigurationid int IDENTITY(1,1) PRIMARY KEY,
    name nvarchar(255) NULL,
    server nvarchar(255) NULL,
    port int NULL,
    authorisation int NOT NULL DEFAULT 0,
    username nvarchar(255) NULL,
    password varbinary(512) NULL,
    certificate nvarchar(255) NULL,
    [from] nvarchar(255) NULL,
    [to] nvarchar(max) NULL,
    cc nvarchar(max) NULL,
    bcc nvarchar(max) NULL
)
GO

CREATE TABLE dbo.svg_ta_queueowners (
    queueownerid int IDENTITY(1,1) PRIMARY KEY,
    name nvarchar(255) NULL,
    swyxserver nvarchar(255) NULL,
    connectionstring nvarchar(1000) NULL,
    [database] nvarchar(255) NULL,
    startdate datetime NULL
)
GO

-- The queues; colours are RRRGGGBBB decimal triplets.
CREATE TABLE dbo.svg_ta_queuenames (
    queuenameid int IDENTITY(1,1) PRIMARY KEY,
    queuename nvarchar(255) NULL,
    [priority] int NULL,
    queuecolorfg int NULL,
    queuecolorbg int NULL,
    callstrategy int NOT NULL DEFAULT 0,
    language int NOT NULL DEFAULT 0,
    ringtime int NOT NULL DEFAULT 20,
    forward_nousernumber nvarchar(255) NULL,
    maxwaitingtime int NOT NULL DEFAULT 0,
    maxwaitingtimenumber nvarchar(255) NULL,
    wrapuptime int NOT NULL DEFAULT 0,
    notifycolourokfg int NULL,
    notifycolourokbg int NULL,
    notifycolournotokfg int NULL,
    notifycolournotokbg int NULL,
    active bit NOT NULL DEFAULT 0,
    license int NULL,
    swyxuserid int NULL,
    allowuserstochangepreferences bit NOT NULL DEFAULT 1,
    holdmusic nvarchar(255) NULL,
    lastusermode int NULL,
    lastusercallwithinseconds int NULL,
    lastuserwaitforuserseconds int NULL,
    callvalidminseconds int NOT NULL DEFAULT 0,
    rankannouncement int NOT NULL DEFAULT 1,
    offercallback int NOT NULL DEFAULT 0,
    callbackinterval int NOT NULL DEFAULT 90,
    callbackconnectto nvarchar(255) NULL,
    callbackannouncement nvarchar(255) NULL,
    categorizemode int NOT NULL DEFAULT 0,
    defaultcategory int NULL
)
GO

-- name is the PBX user name the agent page posts (HiddenField0A); swyxuserid the PBX user id.
CREATE TABLE dbo.svg_ta_users (
    userid int IDENTITY(1,1) PRIMARY KEY,
    name nvarchar(255) NULL,
    active bit NOT NULL DEFAULT 1,
    swyxuserid int NULL,
    aftercalltimemode int NOT NULL DEFAULT 0,
    avatar nvarchar(255) NULL
)
GO

-- agent <-> queue with the agent's settings (svg_sp_setuserinboundmode, svg_sp_setagentnotifyvalue)
CREATE TABLE dbo.svg_ta_queuemembers (
    queuememberid int IDENTITY(1,1) PRIMARY KEY,
    userid int NOT NULL,
    queuenameid int NOT NULL,
    mode int NOT NULL DEFAULT 0,
    [priority] int NOT NULL DEFAULT 5,
    notifynrcrit int NOT NULL DEFAULT 0,
    notifyicon int NULL,
    greencolourbg int NULL,
    greencolourfg int NULL,
    redcolourbg int NULL,
    redcolourfg int NULL,
    dashboard int NOT NULL DEFAULT 1,
    missedcalls int NOT NULL DEFAULT 1,
    visualpriority int NOT NULL DEFAULT 5,
    skilllevel int NULL,
    follow int NULL
)
GO

-- Agents logged in to the agent page: status 3 available, 4 away, 5 do not disturb, 6 client gone;
-- busystate 0 free; suspendtime = end of wrap-up.  (No logout/heartbeat columns: the retention
-- update joins this table with svg_ta_userslog using those names unqualified.)
CREATE TABLE dbo.svg_ta_queuewaitingusers (
    queuewaitinguserid int IDENTITY(1,1) PRIMARY KEY,
    userid int NOT NULL,
    status int NOT NULL DEFAULT 3,
    busystate int NOT NULL DEFAULT 0,
    numlines int NULL,
    extension nvarchar(255) NULL,
    suspendtime datetime NULL,
    logintime datetime NULL,
    alivetime datetime NULL,
    ipaddress nvarchar(50) NULL
)
GO

-- Every call that entered a queue (ecrvg function 0 and 10)
CREATE TABLE dbo.svg_ta_queue (
    queueid int IDENTITY(1,1) PRIMARY KEY,
    queuenameid int NULL,
    callid int NOT NULL,
    called nvarchar(256) NULL,
    [priority] int NULL,
    starttime datetime NOT NULL DEFAULT (getdate()),
    calling nvarchar(256) NULL,
    userrequesttime datetime NULL,
    userid int NULL,
    phone nvarchar(256) NULL,
    connectiontry int NOT NULL DEFAULT 0,
    connectiontime datetime NULL,
    disconnectiontime datetime NULL,
    endtime datetime NULL,
    result int NOT NULL DEFAULT 0,
    livedate datetime NULL,
    callingname nvarchar(256) NULL,
    specialrouting int NOT NULL DEFAULT 0,
    connectedusername nvarchar(256) NULL,
    connecteduserid int NULL,
    connecteduseroutsidevggroup int NOT NULL DEFAULT 0,
    lastusermode int NULL,
    lastuserid int NULL,
    lastusermodevalid datetime NULL,
    queuerang int NULL
)
GO

-- The calls now in a queue (removed when they end, the rest after a day by the service)
CREATE TABLE dbo.svg_ta_queueactual (
    queueactualid int IDENTITY(1,1) PRIMARY KEY,
    callid int NOT NULL,
    queuenameid int NULL,
    starttime datetime NOT NULL DEFAULT (getdate()),
    calling nvarchar(256) NULL,
    callingname nvarchar(256) NULL,
    connecteduserid int NULL,
    connectedusername nvarchar(256) NULL
)
GO

-- An agent asked for a waiting call in the visible queue; ecrvg function 11 hands it over.
CREATE TABLE dbo.svg_ta_queueclientrequest (
    queueclientrequestid int IDENTITY(1,1) PRIMARY KEY,
    callid int NOT NULL,
    userid int NULL,
    swyxname nvarchar(255) NULL,
    requestdatetime datetime NOT NULL DEFAULT (getdate())
)
GO

-- Call attempts per agent (client page method insertcalldetails, ecrvg check_for_usercall)
CREATE TABLE dbo.svg_ta_usercalls (
    id int IDENTITY(1,1) PRIMARY KEY,
    userid int NULL,
    callid int NULL,
    isoutgoingcall bit NOT NULL DEFAULT 0,
    wasconnected bit NOT NULL DEFAULT 0,
    discreason int NULL,
    starttime datetime NULL,
    finishedtime datetime NULL,
    callextension nvarchar(50) NULL,
    calledextension nvarchar(50) NULL,
    calledname nvarchar(50) NULL,
    peersnumber nvarchar(50) NULL,
    peerspabxusername nvarchar(50) NULL,
    lcrprefix nvarchar(50) NULL,
    chargingdetails nvarchar(50) NULL,
    logdate datetime NOT NULL DEFAULT (getdate()),
    category int NULL,
    categoryentered datetime NULL
)
GO

-- queuenameid: > 0 queue login, 0 login, -1 client not available, -2 wrap-up
CREATE TABLE dbo.svg_ta_userslog (
    ID int IDENTITY(1,1) PRIMARY KEY,
    userid int NOT NULL,
    queuenameid int NULL,
    login datetime NULL,
    logout datetime NULL,
    heartbeat datetime NULL
)
GO

CREATE TABLE dbo.svg_ta_wrapuplogs (
    wrapuplogid int IDENTITY(1,1) PRIMARY KEY,
    userid int NULL,
    [action] int NULL,
    callid int NULL,
    duration int NULL,
    logtime datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE dbo.svg_ta_callcategories (
    callcategoryid int IDENTITY(1,1) PRIMARY KEY,
    name nvarchar(255) NULL
)
GO

CREATE TABLE dbo.svg_ta_queuecallcategories (
    queuecallcategoryid int IDENTITY(1,1) PRIMARY KEY,
    queuenameid int NOT NULL,
    callcategoryid int NOT NULL,
    sequence int NOT NULL DEFAULT 0
)
GO

CREATE TABLE dbo.svg_ta_swyxconnections (
    swyxconnectionid int IDENTITY(1,1) PRIMARY KEY,
    logtime datetime NOT NULL DEFAULT (getdate())
)
GO

CREATE TABLE dbo.svg_ta_queuedaysummaries (
    queuedaysummaryid int IDENTITY(1,1) PRIMARY KEY,
    yyyymmdd int NOT NULL
)
GO

CREATE TABLE dbo.svg_ta_usercalldaysummaries (
    usercalldaysummaryid int IDENTITY(1,1) PRIMARY KEY,
    yyyymmdd int NOT NULL
)
GO

-- *_parameter: warning levels (NULL = none, -100..-102 force a level)
CREATE TABLE dbo.svg_ta_wallboardconfigurations (
    wallboardid int IDENTITY(1,1) PRIMARY KEY,
    wallboardname nvarchar(255) NULL,
    displayname nvarchar(255) NULL,
    design int NOT NULL DEFAULT 0,
    language int NOT NULL DEFAULT 1,
    refreshinseconds int NOT NULL DEFAULT 5,
    waiting_parameter int NULL,
    agentsbusy_parameter int NULL,
    agentsavailable_parameter int NULL,
    avgwaitingtime_parameter int NULL,
    servicelevel_parameter int NULL,
    missed_parameter int NULL,
    wallboardtype int NOT NULL DEFAULT 0,
    authorisation int NOT NULL DEFAULT 0
)
GO

CREATE TABLE dbo.svg_ta_wallboardqueues (
    wallboardqueueid int IDENTITY(1,1) PRIMARY KEY,
    wallboardid int NOT NULL,
    queuenameid int NOT NULL,
    waiting_parameter int NULL,
    agentsbusy_parameter int NULL,
    agentsavailable_parameter int NULL,
    avgwaitingtime_parameter int NULL,
    servicelevel_parameter int NULL,
    missed_parameter int NULL,
    sequence int NOT NULL DEFAULT 0
)
GO

CREATE TABLE dbo.svg_ta_wallboardusers (
    wallboarduserid int IDENTITY(1,1) PRIMARY KEY,
    wallboardid int NOT NULL,
    userid int NOT NULL,
    sequence int NOT NULL DEFAULT 0
)
GO

-- Settings of a plain start: retention days, the seconds of the time criteria 2..6, local mail server.
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('callerinformationretentiondays', '7')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('mailinformationretentiondays', '7')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('userinformationretentiondays', '62')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('timecriterion2', '10')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('timecriterion3', '20')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('timecriterion4', '30')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('timecriterion5', '60')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('timecriterion6', '120')
INSERT INTO dbo.svg_ta_smtpconfigurations (name, server, port, authorisation, [from]) VALUES ('Local', '127.0.0.1', 2525, 0, 'reporting@localhost')
GO

-- Service create_data (Service1.Scheduling.cs): one rowset per report type, row 0 the header texts.
-- Type 1: queuenameid + 8 texts per queue, totals row last; types 2..6: texts in columns 0..7.
-- Times are seconds; office hours limit the type-2 rows and give type 4's "closed".
CREATE PROCEDURE dbo.svg_sp_queuepdfreport
    @reporttype int,
    @frequencytype int,
    @interval int,
    @startdatetime_report datetime,
    @enddatetime_report datetime,
    @starttime_officehours datetime,
    @endtime_officehours datetime,
    @queuenameid int,
    @reportid int,
    @language int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @iv int = CASE WHEN isnull(@interval, 0) > 0 THEN @interval ELSE 60 END
    DECLARE @ohs int = isnull(datediff(minute, '2000-01-01', @starttime_officehours) % 1440, 0)
    DECLARE @ohe int = isnull(datediff(minute, '2000-01-01', @endtime_officehours) % 1440, 0)
    DECLARE @all1 int, @all2 int

    IF @reporttype = 1
    BEGIN
        SELECT 0 AS queuenameid, 'svg(10)' AS c0, 'svg(13)' AS c1, 'svg(14)' AS c2, 'svg(15)' AS c3, 'svg(16)' AS c4,
               'svg(17)' AS c5, 'svg(18)' AS c6, 'svg(48)' AS c7, 0 AS sortkey
        UNION ALL
        SELECT n.queuenameid, n.queuename,
               CAST(count(q.queueid) AS nvarchar(10)),
               CAST(sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END) AS nvarchar(10)),
               CAST(sum(CASE WHEN q.result >= 11 AND q.result <= 14 THEN 1 ELSE 0 END) AS nvarchar(10)),
               CAST(CASE WHEN sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END) = 0 THEN 0
                    ELSE isnull(sum(CASE WHEN q.result = 20 THEN datediff(second, q.connectiontime, q.disconnectiontime) ELSE 0 END), 0)
                         / sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END) END AS nvarchar(10)),
               CAST(CASE WHEN count(q.queueid) = 0 THEN 0
                    ELSE isnull(sum(datediff(second, q.starttime, isnull(q.connectiontime, q.disconnectiontime))), 0) / count(q.queueid) END AS nvarchar(10)),
               CAST(CASE WHEN sum(CASE WHEN q.result = 20 OR (q.result >= 11 AND q.result <= 14) THEN 1 ELSE 0 END) = 0 THEN 100
                    ELSE 100 * sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END)
                         / sum(CASE WHEN q.result = 20 OR (q.result >= 11 AND q.result <= 14) THEN 1 ELSE 0 END) END AS nvarchar(10)) + '%',
               CAST(sum(CASE WHEN q.specialrouting > 0 THEN 1 ELSE 0 END) AS nvarchar(10)),
               1
        FROM dbo.svg_ta_queuenames n
        LEFT JOIN dbo.svg_ta_queue q ON q.queuenameid = n.queuenameid
             AND q.starttime >= @startdatetime_report AND q.starttime <= @enddatetime_report
        WHERE (@queuenameid = -1 OR n.queuenameid = @queuenameid) AND (n.active = 1 OR q.queueid IS NOT NULL)
        GROUP BY n.queuenameid, n.queuename
        UNION ALL
        SELECT -1, 'svg(11)',
               CAST(count(q.queueid) AS nvarchar(10)),
               CAST(isnull(sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END), 0) AS nvarchar(10)),
               CAST(isnull(sum(CASE WHEN q.result >= 11 AND q.result <= 14 THEN 1 ELSE 0 END), 0) AS nvarchar(10)),
               CAST(CASE WHEN isnull(sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END), 0) = 0 THEN 0
                    ELSE isnull(sum(CASE WHEN q.result = 20 THEN datediff(second, q.connectiontime, q.disconnectiontime) ELSE 0 END), 0)
                         / sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END) END AS nvarchar(10)),
               CAST(CASE WHEN count(q.queueid) = 0 THEN 0
                    ELSE isnull(sum(datediff(second, q.starttime, isnull(q.connectiontime, q.disconnectiontime))), 0) / count(q.queueid) END AS nvarchar(10)),
               CAST(CASE WHEN isnull(sum(CASE WHEN q.result = 20 OR (q.result >= 11 AND q.result <= 14) THEN 1 ELSE 0 END), 0) = 0 THEN 100
                    ELSE 100 * sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END)
                         / sum(CASE WHEN q.result = 20 OR (q.result >= 11 AND q.result <= 14) THEN 1 ELSE 0 END) END AS nvarchar(10)) + '%',
               CAST(isnull(sum(CASE WHEN q.specialrouting > 0 THEN 1 ELSE 0 END), 0) AS nvarchar(10)),
               2
        FROM dbo.svg_ta_queue q
        WHERE q.starttime >= @startdatetime_report AND q.starttime <= @enddatetime_report
          AND (@queuenameid = -1 OR q.queuenameid = @queuenameid)
        ORDER BY sortkey, c0
        RETURN 0
    END

    -- time of day in steps of @iv minutes (within the office hours when they are set)
    IF @reporttype = 2
    BEGIN
        SELECT 'svg(12)' AS c0, 'svg(13)' AS c1, 'svg(14)' AS c2, 'svg(15)' AS c3, 'svg(16)' AS c4,
               'svg(17)' AS c5, 'svg(18)' AS c6, 'EMPTY' AS c7, -1 AS sortkey
        UNION ALL
        SELECT CAST((datediff(minute, '2000-01-01', q.starttime) % 1440) / @iv * @iv / 60 AS nvarchar(5)) + ':'
               + CASE WHEN (datediff(minute, '2000-01-01', q.starttime) % 1440) / @iv * @iv % 60 < 10 THEN '0' ELSE '' END
               + CAST((datediff(minute, '2000-01-01', q.starttime) % 1440) / @iv * @iv % 60 AS nvarchar(5)),
               CAST(count(q.queueid) AS nvarchar(10)),
               CAST(sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END) AS nvarchar(10)),
               CAST(sum(CASE WHEN q.result >= 11 AND q.result <= 14 THEN 1 ELSE 0 END) AS nvarchar(10)),
               CAST(CASE WHEN sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END) = 0 THEN 0
                    ELSE isnull(sum(CASE WHEN q.result = 20 THEN datediff(second, q.connectiontime, q.disconnectiontime) ELSE 0 END), 0)
                         / sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END) END AS nvarchar(10)),
               CAST(isnull(sum(datediff(second, q.starttime, isnull(q.connectiontime, q.disconnectiontime))), 0) / count(q.queueid) AS nvarchar(10)),
               CAST(CASE WHEN sum(CASE WHEN q.result = 20 OR (q.result >= 11 AND q.result <= 14) THEN 1 ELSE 0 END) = 0 THEN 100
                    ELSE 100 * sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END)
                         / sum(CASE WHEN q.result = 20 OR (q.result >= 11 AND q.result <= 14) THEN 1 ELSE 0 END) END AS nvarchar(10)) + '%',
               'EMPTY',
               (datediff(minute, '2000-01-01', q.starttime) % 1440) / @iv
        FROM dbo.svg_ta_queue q
        WHERE q.starttime >= @startdatetime_report AND q.starttime <= @enddatetime_report
          AND (@queuenameid = -1 OR q.queuenameid = @queuenameid)
          AND (@ohe <= @ohs OR (datediff(minute, '2000-01-01', q.starttime) % 1440 >= @ohs
                                AND datediff(minute, '2000-01-01', q.starttime) % 1440 < @ohe))
        GROUP BY (datediff(minute, '2000-01-01', q.starttime) % 1440) / @iv
        ORDER BY sortkey
        RETURN 0
    END

    -- agents (svg_ta_usercalls): answered and its share, not accepted and its share, speaking time, offered
    IF @reporttype = 3
    BEGIN
        SELECT @all1 = isnull(sum(CASE WHEN u.wasconnected = 1 THEN 1 ELSE 0 END), 0),
               @all2 = isnull(sum(CASE WHEN u.wasconnected = 0 THEN 1 ELSE 0 END), 0)
        FROM dbo.svg_ta_usercalls u INNER JOIN dbo.svg_ta_queue q ON q.callid = u.callid
        WHERE u.isoutgoingcall = 0 AND q.starttime >= @startdatetime_report AND q.starttime <= @enddatetime_report
          AND (@queuenameid = -1 OR q.queuenameid = @queuenameid)

        SELECT 'svg(21)' AS c0, 'svg(14)' AS c1, 'svg(22)' AS c2, 'svg(15)' AS c3, 'svg(23)' AS c4,
               'svg(16)' AS c5, 'svg(13)' AS c6, 'EMPTY' AS c7, 0 AS sortkey
        UNION ALL
        SELECT us.name,
               CAST(sum(CASE WHEN u.wasconnected = 1 THEN 1 ELSE 0 END) AS nvarchar(10)),
               CAST(CASE WHEN @all1 = 0 THEN 0 ELSE 100 * sum(CASE WHEN u.wasconnected = 1 THEN 1 ELSE 0 END) / @all1 END AS nvarchar(10)) + '%',
               CAST(sum(CASE WHEN u.wasconnected = 0 THEN 1 ELSE 0 END) AS nvarchar(10)),
               CAST(CASE WHEN @all2 = 0 THEN 0 ELSE 100 * sum(CASE WHEN u.wasconnected = 0 THEN 1 ELSE 0 END) / @all2 END AS nvarchar(10)) + '%',
               CAST(CASE WHEN sum(CASE WHEN u.wasconnected = 1 THEN 1 ELSE 0 END) = 0 THEN 0
                    ELSE isnull(sum(CASE WHEN u.wasconnected = 1 THEN datediff(second, u.starttime, u.finishedtime) ELSE 0 END), 0)
                         / sum(CASE WHEN u.wasconnected = 1 THEN 1 ELSE 0 END) END AS nvarchar(10)),
               CAST(count(u.id) AS nvarchar(10)),
               'EMPTY', 1
        FROM dbo.svg_ta_usercalls u
        INNER JOIN dbo.svg_ta_queue q ON q.callid = u.callid
        LEFT JOIN dbo.svg_ta_users us ON us.userid = u.userid
        WHERE u.isoutgoingcall = 0 AND q.starttime >= @startdatetime_report AND q.starttime <= @enddatetime_report
          AND (@queuenameid = -1 OR q.queuenameid = @queuenameid)
        GROUP BY u.userid, us.name
        ORDER BY sortkey, c0
        RETURN 0
    END

    -- overflow per queue: special routing, its effect, most callers waiting at once, calls while closed
    IF @reporttype = 4
    BEGIN
        SELECT 'svg(45)' AS c0, 'svg(46)' AS c1, 'svg(47)' AS c2, 'svg(48)' AS c3, 'svg(49)' AS c4,
               'svg(60)' AS c5, 'svg(61)' AS c6, 'EMPTY' AS c7, 0 AS sortkey
        UNION ALL
        SELECT n.queuename,
               CAST(sum(CASE WHEN q.specialrouting IN (1, 3, 4) THEN 1 ELSE 0 END) AS nvarchar(10)),
               CAST(sum(CASE WHEN q.specialrouting = 2 THEN 1 ELSE 0 END) AS nvarchar(10)),
               CAST(sum(CASE WHEN q.specialrouting > 0 THEN 1 ELSE 0 END) AS nvarchar(10)),
               CAST(100 * sum(CASE WHEN q.specialrouting > 0 THEN 1 ELSE 0 END) / count(q.queueid) AS nvarchar(10)) + '%',
               CAST(isnull(max(q.queuerang), 0) AS nvarchar(10)),
               CAST(sum(CASE WHEN @ohe > @ohs AND (datediff(minute, '2000-01-01', q.starttime) % 1440 < @ohs
                                                  OR datediff(minute, '2000-01-01', q.starttime) % 1440 >= @ohe) THEN 1 ELSE 0 END) AS nvarchar(10)),
               'EMPTY', 1
        FROM dbo.svg_ta_queue q INNER JOIN dbo.svg_ta_queuenames n ON n.queuenameid = q.queuenameid
        WHERE q.starttime >= @startdatetime_report AND q.starttime <= @enddatetime_report
          AND (@queuenameid = -1 OR q.queuenameid = @queuenameid)
        GROUP BY n.queuenameid, n.queuename
        ORDER BY sortkey, c0
        RETURN 0
    END

    -- calls answered by agents who are not members of the queue; the header carries their number in column 6
    IF @reporttype = 5
    BEGIN
        SELECT @all1 = count(*) FROM dbo.svg_ta_queue q
        WHERE q.result = 20 AND q.connecteduseroutsidevggroup = 1
          AND q.starttime >= @startdatetime_report AND q.starttime <= @enddatetime_report
          AND (@queuenameid = -1 OR q.queuenameid = @queuenameid)

        SELECT 'svg(51)' AS c0, 'svg(52)' AS c1, 'svg(53)' AS c2, '' AS c3, '' AS c4, '' AS c5,
               CAST(@all1 AS nvarchar(10)) AS c6, 'EMPTY' AS c7, 0 AS sortkey
        UNION ALL
        SELECT q.connectedusername, CAST(count(*) AS nvarchar(10)),
               CAST(100 * count(*) / @all1 AS nvarchar(10)) + '%', '', '', '', '', 'EMPTY', 1
        FROM dbo.svg_ta_queue q
        WHERE q.result = 20 AND q.connecteduseroutsidevggroup = 1
          AND q.starttime >= @startdatetime_report AND q.starttime <= @enddatetime_report
          AND (@queuenameid = -1 OR q.queuenameid = @queuenameid)
        GROUP BY q.connectedusername
        ORDER BY sortkey, c0
        RETURN 0
    END

    -- categories of the answered calls; 'noncat' in column 4 adds the share without uncategorized calls
    IF @reporttype = 6
    BEGIN
        SELECT @all1 = isnull(sum(CASE WHEN c.callcategoryid IS NULL THEN 0 ELSE 1 END), 0),
               @all2 = isnull(sum(CASE WHEN c.callcategoryid IS NULL THEN 1 ELSE 0 END), 0)
        FROM dbo.svg_ta_usercalls u
        INNER JOIN dbo.svg_ta_queue q ON q.callid = u.callid
        LEFT JOIN dbo.svg_ta_callcategories c ON c.callcategoryid = u.category
        WHERE u.wasconnected = 1 AND u.isoutgoingcall = 0
          AND q.starttime >= @startdatetime_report AND q.starttime <= @enddatetime_report
          AND (@queuenameid = -1 OR q.queuenameid = @queuenameid)

        SELECT 'svg(55)' AS c0, 'svg(56)' AS c1, 'svg(57)' AS c2, 'svg(58)' AS c3,
               CASE WHEN @all2 > 0 THEN 'noncat' ELSE '' END AS c4, '' AS c5, '' AS c6, '' AS c7,
               0 AS sortkey, 0 AS amount
        UNION ALL
        SELECT isnull(c.name, 'svg(59)'), CAST(count(*) AS nvarchar(10)),
               CAST(100 * count(*) / (@all1 + @all2) AS nvarchar(10)) + '%',
               CASE WHEN c.callcategoryid IS NULL OR @all1 = 0 THEN '' ELSE CAST(100 * count(*) / @all1 AS nvarchar(10)) + '%' END,
               '', '', '', '', 1, count(*)
        FROM dbo.svg_ta_usercalls u
        INNER JOIN dbo.svg_ta_queue q ON q.callid = u.callid
        LEFT JOIN dbo.svg_ta_callcategories c ON c.callcategoryid = u.category
        WHERE u.wasconnected = 1 AND u.isoutgoingcall = 0
          AND q.starttime >= @startdatetime_report AND q.starttime <= @enddatetime_report
          AND (@queuenameid = -1 OR q.queuenameid = @queuenameid)
        GROUP BY c.callcategoryid, c.name
        ORDER BY sortkey, amount DESC
        RETURN 0
    END
    RETURN 1
END
GO

-- uservg get_userid_special: the agent's user id by PBX user name, -1 when unknown
CREATE PROCEDURE dbo.svg_sp_getqueueuserid
    @username nvarchar(255),
    @userid int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    SET @userid = -1
    SELECT @userid = userid FROM dbo.svg_ta_users WHERE name = @username
END
GO

-- uservg create_statuspulldown: the agent page opened; the agent waits for calls from now on
CREATE PROCEDURE dbo.svg_sp_registerlogin
    @userid int,
    @swyxusername nvarchar(50),
    @ipaddress nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON
    IF EXISTS (SELECT userid FROM dbo.svg_ta_queuewaitingusers WHERE userid = @userid)
        UPDATE dbo.svg_ta_queuewaitingusers SET status = 3, busystate = 0, logintime = getdate(), alivetime = getdate(), ipaddress = @ipaddress
        WHERE userid = @userid
    ELSE
        INSERT INTO dbo.svg_ta_queuewaitingusers (userid, status, busystate, logintime, alivetime, ipaddress)
        VALUES (@userid, 3, 0, getdate(), getdate(), @ipaddress)
    UPDATE dbo.svg_ta_userslog SET logout = getdate() WHERE userid = @userid AND logout IS NULL
    INSERT INTO dbo.svg_ta_userslog (userid, queuenameid, login, heartbeat) VALUES (@userid, 0, getdate(), getdate())
    INSERT INTO dbo.svg_ta_userslog (userid, queuenameid, login, heartbeat)
    SELECT @userid, queuenameid, getdate(), getdate() FROM dbo.svg_ta_queuemembers WHERE userid = @userid AND [priority] > 0
END
GO

-- Eleven callers in uservg/queues: row 0 holds the seconds of time criteria 2..6 (columns 0, 2..5),
-- then one row per queue of the agent: 0 id, 1 name, 2 mode, 3 priority, 4 notify count,
-- 5 time criterion in seconds, 6-9 notify colours icon/text normal and red, 10 dashboard,
-- 11 missed calls, 12 queue colour, 13 notify icon, 14 allow changes, 15 visual priority,
-- 16 skill level, 17 call strategy.
CREATE PROCEDURE dbo.svg_sp_getqueuesforusers
    @userid int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @t2 int, @t3 int, @t4 int, @t5 int, @t6 int
    SELECT @t2 = CAST(settingvalue AS int) FROM dbo.svg_ta_globalsettings WHERE settingname = 'timecriterion2'
    SELECT @t3 = CAST(settingvalue AS int) FROM dbo.svg_ta_globalsettings WHERE settingname = 'timecriterion3'
    SELECT @t4 = CAST(settingvalue AS int) FROM dbo.svg_ta_globalsettings WHERE settingname = 'timecriterion4'
    SELECT @t5 = CAST(settingvalue AS int) FROM dbo.svg_ta_globalsettings WHERE settingname = 'timecriterion5'
    SELECT @t6 = CAST(settingvalue AS int) FROM dbo.svg_ta_globalsettings WHERE settingname = 'timecriterion6'

    SELECT @t2 AS queuenameid, '' AS queuename, @t3 AS mode, @t4 AS [priority], @t5 AS notifynrcrit, @t6 AS notifytimecrit,
           CAST(NULL AS int) AS greencolourbg, CAST(NULL AS int) AS greencolourfg, CAST(NULL AS int) AS redcolourbg,
           CAST(NULL AS int) AS redcolourfg, CAST(NULL AS int) AS dashboard, CAST(NULL AS int) AS missedcalls,
           CAST(NULL AS int) AS queuecolor, CAST(NULL AS int) AS notifyicon, CAST(NULL AS bit) AS allowuserstochangepreferences,
           CAST(NULL AS int) AS visualpriority, CAST(NULL AS int) AS skilllevel, CAST(NULL AS int) AS callstrategy, 0 AS sortkey
    UNION ALL
    SELECT n.queuenameid, n.queuename, m.mode, m.[priority], m.notifynrcrit,
           CASE m.mode / 100 WHEN 2 THEN @t2 WHEN 3 THEN @t3 WHEN 4 THEN @t4 WHEN 5 THEN @t5 WHEN 6 THEN @t6 ELSE 0 END,
           isnull(m.greencolourbg, n.notifycolourokbg), isnull(m.greencolourfg, n.notifycolourokfg),
           isnull(m.redcolourbg, n.notifycolournotokbg), isnull(m.redcolourfg, n.notifycolournotokfg),
           m.dashboard, m.missedcalls, n.queuecolorbg, m.notifyicon, n.allowuserstochangepreferences,
           m.visualpriority, m.skilllevel, n.callstrategy, 1
    FROM dbo.svg_ta_queuemembers m INNER JOIN dbo.svg_ta_queuenames n ON n.queuenameid = m.queuenameid
    WHERE m.userid = @userid AND n.active = 1
    ORDER BY sortkey, queuename
END
GO

-- uservg get_visible_queue: waiting calls and call-back proposals of the queues the agent shows
CREATE PROCEDURE dbo.svg_sp_visiblequeue
    @userid int
AS
BEGIN
    SET NOCOUNT ON
    SELECT q.queueid, q.callid, q.result, q.phone, q.starttime, q.queuenameid, n.queuename, q.calling, q.callingname,
           q.queuenameid AS campaignid
    FROM dbo.svg_ta_queue q
    INNER JOIN dbo.svg_ta_queuemembers m ON m.queuenameid = q.queuenameid AND m.userid = @userid
    INNER JOIN dbo.svg_ta_queuenames n ON n.queuenameid = q.queuenameid
    WHERE m.mode % 2 = 0 AND ((q.result = 0 AND q.disconnectiontime IS NULL) OR q.result = 1)
    ORDER BY m.visualpriority, q.[priority], q.starttime
END
GO

-- uservg link_Click: the agent takes a waiting call (handed over by ecrvg function 11)
-- or a call-back proposal (the agent calls back)
CREATE PROCEDURE dbo.svg_sp_getcallfromvisiblequeue
    @username nvarchar(256),
    @callid int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @userid int, @queueid int, @result int
    SELECT @userid = userid FROM dbo.svg_ta_users WHERE name = @username
    SELECT @queueid = max(queueid) FROM dbo.svg_ta_queue WHERE callid = @callid
    SELECT @result = result FROM dbo.svg_ta_queue WHERE queueid = @queueid
    IF @result = 1
        UPDATE dbo.svg_ta_queue SET result = 20, userid = @userid, userrequesttime = getdate(), connectiontime = getdate(),
               connectedusername = @username
        WHERE queueid = @queueid
    IF @result = 0
    BEGIN
        DELETE FROM dbo.svg_ta_queueclientrequest WHERE callid = @callid
        INSERT INTO dbo.svg_ta_queueclientrequest (callid, userid, swyxname, requestdatetime) VALUES (@callid, @userid, @username, getdate())
        UPDATE dbo.svg_ta_queue SET userrequesttime = getdate() WHERE queueid = @queueid
    END
END
GO

-- Agent settings per queue (queuenameid 0 = all the agent's queues): < 1000 the whole mode
-- (queues.aspx), 1000/1001 shown/hidden, 2000+n quantity criterion, 3000+n time criterion,
-- 9000/9001 dashboard off/on, 9002/9003 missed calls off/on, 10000+n call dispatch
CREATE PROCEDURE dbo.svg_sp_setuserinboundmode
    @userid int,
    @queuenameid int,
    @inboundmode int
AS
BEGIN
    SET NOCOUNT ON
    UPDATE dbo.svg_ta_queuemembers SET
        mode = CASE WHEN @inboundmode < 1000 THEN @inboundmode
                    WHEN @inboundmode IN (1000, 1001) THEN mode - mode % 2 + @inboundmode - 1000
                    WHEN @inboundmode >= 2000 AND @inboundmode < 3000 THEN mode / 100 * 100 + (@inboundmode - 2000) * 2 + mode % 2
                    WHEN @inboundmode >= 3000 AND @inboundmode < 4000 THEN (@inboundmode - 3000) * 100 + mode % 100
                    ELSE mode END,
        dashboard = CASE WHEN @inboundmode IN (9000, 9001) THEN @inboundmode - 9000 ELSE dashboard END,
        missedcalls = CASE WHEN @inboundmode IN (9002, 9003) THEN @inboundmode - 9002 ELSE missedcalls END,
        [priority] = CASE WHEN @inboundmode >= 10000 THEN @inboundmode - 10000 ELSE [priority] END
    WHERE userid = @userid AND (queuenameid = @queuenameid OR @queuenameid = 0)
END
GO

-- queues.aspx / uservg notification settings: item 1 count, 2 icon, 3-6 colours icon/text normal, icon/text red
CREATE PROCEDURE dbo.svg_sp_setagentnotifyvalue
    @userid int,
    @campaignid int,
    @item int,
    @value int
AS
BEGIN
    SET NOCOUNT ON
    UPDATE dbo.svg_ta_queuemembers SET
        notifynrcrit = CASE WHEN @item = 1 THEN @value ELSE notifynrcrit END,
        notifyicon = CASE WHEN @item = 2 THEN @value ELSE notifyicon END,
        greencolourbg = CASE WHEN @item = 3 THEN @value ELSE greencolourbg END,
        greencolourfg = CASE WHEN @item = 4 THEN @value ELSE greencolourfg END,
        redcolourbg = CASE WHEN @item = 5 THEN @value ELSE redcolourbg END,
        redcolourfg = CASE WHEN @item = 6 THEN @value ELSE redcolourfg END
    WHERE userid = @userid AND (queuenameid = @campaignid OR @campaignid = 0)
END
GO

-- uservg update_visprio: order of the queue's calls in the visible queue
CREATE PROCEDURE dbo.svg_sp_setvisualpriority
    @userid int,
    @queuenameid int,
    @value int
AS
BEGIN
    SET NOCOUNT ON
    UPDATE dbo.svg_ta_queuemembers SET visualpriority = @value
    WHERE userid = @userid AND (queuenameid = @queuenameid OR @queuenameid = 0)
END
GO

-- uservg get_statistics: today's figures of the queues ticked for the dashboard;
-- queue -3 none ticked, -1 all, -2 several, else the one queue
CREATE PROCEDURE dbo.svg_sp_getuserqueuestatistics
    @userid int,
    @queuenameid int OUTPUT,
    @queuecolorfg int OUTPUT,
    @queuecolorbg int OUTPUT,
    @name nvarchar(255) OUTPUT,
    @answeredcalls int OUTPUT,
    @ownansweredcalls int OUTPUT,
    @missed int OUTPUT,
    @ownmissed int OUTPUT,
    @callingtime int OUTPUT,
    @owncallingtime int OUTPUT,
    @waitingtime int OUTPUT,
    @waiting int OUTPUT,
    @loggedin int OUTPUT,
    @servicelevel int OUTPUT,
    @verbroken int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @today datetime = dateadd(day, datediff(day, '2000-01-01', getdate()), '2000-01-01')
    DECLARE @members int, @ticked int
    SELECT @members = count(*), @ticked = isnull(sum(CASE WHEN dashboard = 1 THEN 1 ELSE 0 END), 0)
    FROM dbo.svg_ta_queuemembers WHERE userid = @userid
    SET @queuenameid = CASE WHEN @ticked = 0 THEN -3 WHEN @ticked = @members THEN -1 ELSE -2 END
    SET @queuecolorfg = 0
    SET @queuecolorbg = 0
    SET @name = ''
    IF @ticked = 1
        SELECT @queuenameid = n.queuenameid, @name = isnull(n.queuename, ''), @queuecolorfg = isnull(n.queuecolorfg, 0),
               @queuecolorbg = isnull(n.queuecolorbg, 0)
        FROM dbo.svg_ta_queuemembers m INNER JOIN dbo.svg_ta_queuenames n ON n.queuenameid = m.queuenameid
        WHERE m.userid = @userid AND m.dashboard = 1

    SELECT @answeredcalls = isnull(sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END), 0),
           @ownansweredcalls = isnull(sum(CASE WHEN q.result = 20 AND q.userid = @userid THEN 1 ELSE 0 END), 0),
           @missed = isnull(sum(CASE WHEN q.result >= 11 AND q.result <= 14 THEN 1 ELSE 0 END), 0),
           @verbroken = isnull(sum(CASE WHEN q.result IN (11, 13) THEN 1 ELSE 0 END), 0),
           @callingtime = isnull(sum(CASE WHEN q.result = 20 THEN datediff(second, q.connectiontime, isnull(q.disconnectiontime, getdate())) ELSE 0 END), 0),
           @owncallingtime = isnull(sum(CASE WHEN q.result = 20 AND q.userid = @userid
                                             THEN datediff(second, q.connectiontime, isnull(q.disconnectiontime, getdate())) ELSE 0 END), 0),
           @waitingtime = isnull(sum(CASE WHEN q.result = 20 THEN datediff(second, q.starttime, q.connectiontime) ELSE 0 END), 0),
           @waiting = isnull(sum(CASE WHEN q.result = 0 AND q.disconnectiontime IS NULL THEN 1 ELSE 0 END), 0)
    FROM dbo.svg_ta_queue q
    INNER JOIN dbo.svg_ta_queuemembers m ON m.queuenameid = q.queuenameid AND m.userid = @userid AND m.dashboard = 1
    WHERE q.starttime >= @today

    SELECT @ownmissed = count(*) FROM dbo.svg_ta_usercalls
    WHERE userid = @userid AND wasconnected = 0 AND isoutgoingcall = 0 AND starttime >= @today

    SELECT @loggedin = count(*) FROM dbo.svg_ta_queuewaitingusers w
    WHERE w.status <> 6 AND EXISTS (SELECT o.userid FROM dbo.svg_ta_queuemembers o
                                    INNER JOIN dbo.svg_ta_queuemembers m ON m.queuenameid = o.queuenameid
                                    WHERE o.userid = w.userid AND m.userid = @userid AND m.dashboard = 1)

    SET @servicelevel = CASE WHEN @answeredcalls + @missed = 0 THEN 100 ELSE 100 * @answeredcalls / (@answeredcalls + @missed) END
END
GO

-- uservg get_gemist: today's missed calls of the queues ticked for missed calls
CREATE PROCEDURE dbo.svg_sp_missedcalls
    @userid int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @today datetime = dateadd(day, datediff(day, '2000-01-01', getdate()), '2000-01-01')
    SELECT q.queueid, q.callid, q.result, q.phone, q.starttime, q.queuenameid, n.queuename, q.calling, q.callingname,
           q.queuenameid AS campaignid, q.disconnectiontime, q.queuenameid AS groupid
    FROM dbo.svg_ta_queue q
    INNER JOIN dbo.svg_ta_queuemembers m ON m.queuenameid = q.queuenameid AND m.userid = @userid AND m.missedcalls = 1
    INNER JOIN dbo.svg_ta_queuenames n ON n.queuenameid = q.queuenameid
    WHERE q.result >= 11 AND q.result <= 14 AND q.starttime >= @today
      AND datediff(second, q.starttime, q.disconnectiontime) >= n.callvalidminseconds
    ORDER BY q.queuenameid, q.starttime DESC
END
GO

-- uservg update_missedstatus_button: the missed call was called back
CREATE PROCEDURE dbo.svg_sp_updatemissedstatus
    @queueid int
AS
BEGIN
    SET NOCOUNT ON
    UPDATE dbo.svg_ta_queue SET result = result + 2 WHERE queueid = @queueid AND result IN (11, 12)
END
GO

-- uservg reset_missedstatus_button
CREATE PROCEDURE dbo.svg_sp_resetmissedstatus
    @queueid int
AS
BEGIN
    SET NOCOUNT ON
    UPDATE dbo.svg_ta_queue SET result = result - 2 WHERE queueid = @queueid AND result IN (13, 14)
END
GO

-- page method updatebusystatus: line state of the agent's phone client (0 free)
CREATE PROCEDURE dbo.svg_sp_updateuserqueuebusystate
    @userid int,
    @busystatus int,
    @follow int,
    @result int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE dbo.svg_ta_queuewaitingusers SET busystate = @busystatus, alivetime = getdate() WHERE userid = @userid
    IF @follow >= 0
        UPDATE dbo.svg_ta_queuemembers SET follow = @follow WHERE userid = @userid
    UPDATE dbo.svg_ta_userslog SET heartbeat = getdate() WHERE userid = @userid AND logout IS NULL
    SET @result = 0
END
GO

-- page methods userdatachanged / environnotavail: 3 available, 4 away, 5 do not disturb, 6 client gone
CREATE PROCEDURE dbo.svg_sp_updateuserqueuestatus
    @userid int,
    @status int,
    @numlines int,
    @extension nvarchar(255),
    @result int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    IF NOT EXISTS (SELECT userid FROM dbo.svg_ta_queuewaitingusers WHERE userid = @userid)
        INSERT INTO dbo.svg_ta_queuewaitingusers (userid, status, busystate, logintime, alivetime) VALUES (@userid, @status, 0, getdate(), getdate())
    UPDATE dbo.svg_ta_queuewaitingusers SET status = @status,
           numlines = CASE WHEN @numlines >= 0 THEN @numlines ELSE numlines END,
           extension = CASE WHEN @extension <> '' THEN @extension ELSE extension END,
           alivetime = getdate()
    WHERE userid = @userid
    IF @status = 6
    BEGIN
        IF NOT EXISTS (SELECT userid FROM dbo.svg_ta_userslog WHERE userid = @userid AND queuenameid = -1 AND logout IS NULL)
            INSERT INTO dbo.svg_ta_userslog (userid, queuenameid, login, heartbeat) VALUES (@userid, -1, getdate(), getdate())
    END
    ELSE
        UPDATE dbo.svg_ta_userslog SET logout = getdate() WHERE userid = @userid AND queuenameid = -1 AND logout IS NULL
    UPDATE dbo.svg_ta_userslog SET heartbeat = getdate() WHERE userid = @userid AND logout IS NULL
    SET @result = 0
END
GO

-- page method updateaftercalltime: -1 ends the wrap-up time, 1 / 2 add 30 / 60 seconds, 0 only reads it
CREATE PROCEDURE dbo.svg_sp_updateuseraftercalltime
    @userid int,
    @incrementplus int,
    @wrapupsuspendtime datetime OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @callid int
    UPDATE dbo.svg_ta_queuewaitingusers SET suspendtime =
           CASE WHEN @incrementplus < 0 THEN getdate()
                WHEN @incrementplus > 0 THEN dateadd(second, 30 * @incrementplus, CASE WHEN suspendtime > getdate() THEN suspendtime ELSE getdate() END)
                ELSE suspendtime END
    WHERE userid = @userid
    SET @wrapupsuspendtime = getdate()
    SELECT @wrapupsuspendtime = isnull(suspendtime, getdate()) FROM dbo.svg_ta_queuewaitingusers WHERE userid = @userid
    IF @incrementplus <> 0
    BEGIN
        SELECT TOP 1 @callid = callid FROM dbo.svg_ta_usercalls WHERE userid = @userid ORDER BY id DESC
        INSERT INTO dbo.svg_ta_wrapuplogs (userid, [action], callid, duration, logtime)
        VALUES (@userid, @incrementplus, @callid, datediff(second, getdate(), @wrapupsuspendtime), getdate())
    END
END
GO

-- page method insertcalldetails: one call of the agent's phone client
CREATE PROCEDURE dbo.svg_sp_insertintousercalls
    @userid int,
    @callid int,
    @isoutgoingcall bit,
    @wasconnected bit,
    @discreason int,
    @starttime datetime,
    @finishedtime datetime,
    @callextension nvarchar(50),
    @calledextension nvarchar(50),
    @calledname nvarchar(50),
    @peersnumber nvarchar(50),
    @peerspabxusername nvarchar(50),
    @lcrprefix nvarchar(50),
    @chargingdetails nvarchar(50)
AS
BEGIN
    SET NOCOUNT ON
    INSERT INTO dbo.svg_ta_usercalls (userid, callid, isoutgoingcall, wasconnected, discreason, starttime, finishedtime, callextension,
                                      calledextension, calledname, peersnumber, peerspabxusername, lcrprefix, chargingdetails, logdate)
    VALUES (@userid, @callid, @isoutgoingcall, @wasconnected, @discreason, @starttime, @finishedtime, @callextension,
            @calledextension, @calledname, @peersnumber, @peerspabxusername, @lcrprefix, @chargingdetails, getdate())
END
GO

-- uservg determine_category / get_notifications: the agent's last answered queue call (@callid 0 = any);
-- categorizemode 0 when it has a category or its queue asks for none.  @endmode 1 ends the wrap-up time.
CREATE PROCEDURE dbo.svg_sp_getcategoriesforcall
    @userid int,
    @callid int,
    @endmode int,
    @usercallsid int OUTPUT,
    @queuenameid int OUTPUT,
    @categorizemode int OUTPUT,
    @finishedtime datetime OUTPUT,
    @calling nvarchar(255) OUTPUT,
    @callingname nvarchar(255) OUTPUT,
    @wrapuptime int OUTPUT,
    @aftercalltimemode int OUTPUT,
    @defaultcategory int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    SET @usercallsid = 0
    SET @queuenameid = 0
    SET @categorizemode = 0
    SET @wrapuptime = 0
    SET @aftercalltimemode = 0
    SET @defaultcategory = -1
    IF @endmode = 1
        UPDATE dbo.svg_ta_queuewaitingusers SET suspendtime = getdate() WHERE userid = @userid AND suspendtime > getdate()
    SELECT TOP 1 @usercallsid = u.id, @finishedtime = u.finishedtime, @queuenameid = q.queuenameid, @calling = isnull(q.calling, ''),
           @callingname = isnull(q.callingname, ''), @defaultcategory = isnull(n.defaultcategory, -1),
           @categorizemode = CASE WHEN u.category IS NULL THEN n.categorizemode ELSE 0 END
    FROM dbo.svg_ta_usercalls u
    INNER JOIN dbo.svg_ta_queue q ON q.callid = u.callid
    INNER JOIN dbo.svg_ta_queuenames n ON n.queuenameid = q.queuenameid
    WHERE u.userid = @userid AND u.wasconnected = 1 AND u.isoutgoingcall = 0 AND (u.callid = @callid OR @callid = 0)
    ORDER BY u.id DESC
    SELECT @aftercalltimemode = aftercalltimemode FROM dbo.svg_ta_users WHERE userid = @userid
    SELECT @wrapuptime = CASE WHEN suspendtime > getdate() THEN datediff(second, getdate(), suspendtime) ELSE 0 END
    FROM dbo.svg_ta_queuewaitingusers WHERE userid = @userid
END
GO

-- wallboardvg getwallboarddata: configuration and today's figures of the wallboard's queues
-- (all active queues when it lists none); @subqueue is the JSON fragment ', "queues":[...]'
CREATE PROCEDURE dbo.svg_sp_wallboardinfo
    @wallboardid int,
    @displayname nvarchar(255) OUTPUT,
    @design int OUTPUT,
    @language int OUTPUT,
    @refreshinseconds int OUTPUT,
    @waiting_parameter int OUTPUT,
    @agentsbusy_parameter int OUTPUT,
    @agentsavailable_parameter int OUTPUT,
    @avgwaitingtime_parameter int OUTPUT,
    @servicelevel_parameter int OUTPUT,
    @missed_parameter int OUTPUT,
    @answered int OUTPUT,
    @missed int OUTPUT,
    @servicelevel int OUTPUT,
    @avwaitingtime int OUTPUT,
    @avspeakingtime int OUTPUT,
    @waiting int OUTPUT,
    @longestwaiting int OUTPUT,
    @available int OUTPUT,
    @busy int OUTPUT,
    @wallboardtype int OUTPUT,
    @authorisation int OUTPUT,
    @subqueue nvarchar(max) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @today datetime = dateadd(day, datediff(day, '2000-01-01', getdate()), '2000-01-01')
    DECLARE @allqueues int = 1
    DECLARE @waitsum int, @talksum int
    SET @displayname = ''
    SET @design = 0
    SET @language = 1
    SET @refreshinseconds = 5
    SET @waiting_parameter = -9999
    SET @agentsbusy_parameter = -9999
    SET @agentsavailable_parameter = -9999
    SET @avgwaitingtime_parameter = -9999
    SET @servicelevel_parameter = -9999
    SET @missed_parameter = -9999
    SET @wallboardtype = 0
    SET @authorisation = 0
    SELECT @displayname = isnull(displayname, ''), @design = design, @language = language, @refreshinseconds = refreshinseconds,
           @waiting_parameter = isnull(waiting_parameter, -9999), @agentsbusy_parameter = isnull(agentsbusy_parameter, -9999),
           @agentsavailable_parameter = isnull(agentsavailable_parameter, -9999),
           @avgwaitingtime_parameter = isnull(avgwaitingtime_parameter, -9999),
           @servicelevel_parameter = isnull(servicelevel_parameter, -9999), @missed_parameter = isnull(missed_parameter, -9999),
           @wallboardtype = wallboardtype, @authorisation = authorisation
    FROM dbo.svg_ta_wallboardconfigurations WHERE wallboardid = @wallboardid
    IF EXISTS (SELECT queuenameid FROM dbo.svg_ta_wallboardqueues WHERE wallboardid = @wallboardid)
        SET @allqueues = 0

    SELECT @answered = isnull(sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END), 0),
           @missed = isnull(sum(CASE WHEN q.result >= 11 AND q.result <= 14 THEN 1 ELSE 0 END), 0),
           @waitsum = isnull(sum(CASE WHEN q.result = 20 THEN datediff(second, q.starttime, q.connectiontime) ELSE 0 END), 0),
           @talksum = isnull(sum(CASE WHEN q.result = 20 THEN datediff(second, q.connectiontime, isnull(q.disconnectiontime, getdate())) ELSE 0 END), 0),
           @waiting = isnull(sum(CASE WHEN q.result = 0 AND q.disconnectiontime IS NULL THEN 1 ELSE 0 END), 0),
           @longestwaiting = isnull(max(CASE WHEN q.result = 0 AND q.disconnectiontime IS NULL THEN datediff(second, q.starttime, getdate()) ELSE 0 END), 0)
    FROM dbo.svg_ta_queue q
    INNER JOIN dbo.svg_ta_queuenames n ON n.queuenameid = q.queuenameid
    LEFT JOIN dbo.svg_ta_wallboardqueues w ON w.queuenameid = q.queuenameid AND w.wallboardid = @wallboardid
    WHERE q.starttime >= @today AND ((@allqueues = 1 AND n.active = 1) OR w.queuenameid IS NOT NULL)
    SET @servicelevel = CASE WHEN @answered + @missed = 0 THEN 100 ELSE 100 * @answered / (@answered + @missed) END
    SET @avwaitingtime = CASE WHEN @answered = 0 THEN 0 ELSE @waitsum / @answered END
    SET @avspeakingtime = CASE WHEN @answered = 0 THEN 0 ELSE @talksum / @answered END

    SELECT @available = isnull(sum(CASE WHEN u.status = 3 AND u.busystate = 0 AND (u.suspendtime IS NULL OR u.suspendtime <= getdate()) THEN 1 ELSE 0 END), 0),
           @busy = isnull(sum(CASE WHEN u.busystate > 0 THEN 1 ELSE 0 END), 0)
    FROM dbo.svg_ta_queuewaitingusers u
    WHERE u.status <> 6 AND EXISTS (SELECT m.userid FROM dbo.svg_ta_queuemembers m
                                    INNER JOIN dbo.svg_ta_queuenames n ON n.queuenameid = m.queuenameid
                                    LEFT JOIN dbo.svg_ta_wallboardqueues w ON w.queuenameid = m.queuenameid AND w.wallboardid = @wallboardid
                                    WHERE m.userid = u.userid AND m.[priority] > 0
                                      AND ((@allqueues = 1 AND n.active = 1) OR w.queuenameid IS NOT NULL))

    SET @subqueue = ''
    SELECT @subqueue = @subqueue + CASE WHEN @subqueue = '' THEN '' ELSE ',' END
           + '{"queuenameid":"' + CAST(n.queuenameid AS nvarchar(10)) + '","queuename":"' + isnull(n.queuename, '')
           + '","waiting":"' + CAST(isnull(sum(CASE WHEN q.result = 0 AND q.disconnectiontime IS NULL THEN 1 ELSE 0 END), 0) AS nvarchar(10))
           + '","longestwaiting":"' + CAST(isnull(max(CASE WHEN q.result = 0 AND q.disconnectiontime IS NULL THEN datediff(second, q.starttime, getdate()) ELSE 0 END), 0) AS nvarchar(10))
           + '","answered":"' + CAST(isnull(sum(CASE WHEN q.result = 20 THEN 1 ELSE 0 END), 0) AS nvarchar(10))
           + '","missed":"' + CAST(isnull(sum(CASE WHEN q.result >= 11 AND q.result <= 14 THEN 1 ELSE 0 END), 0) AS nvarchar(10)) + '"}'
    FROM dbo.svg_ta_queuenames n
    LEFT JOIN dbo.svg_ta_wallboardqueues w ON w.queuenameid = n.queuenameid AND w.wallboardid = @wallboardid
    LEFT JOIN dbo.svg_ta_queue q ON q.queuenameid = n.queuenameid AND q.starttime >= @today
    WHERE (@allqueues = 1 AND n.active = 1) OR w.queuenameid IS NOT NULL
    GROUP BY n.queuenameid, n.queuename, w.sequence
    ORDER BY w.sequence, n.queuename
    SET @subqueue = ', "queues":[' + @subqueue + ']'
END
GO

-- ecrvg function 0: a call enters a queue; the queue's settings go back to the routing script
CREATE PROCEDURE dbo.svg_sp_insertintoqueue
    @callid int,
    @queuenameid int,
    @called nvarchar(256),
    @priority int,
    @calling nvarchar(256),
    @result int,
    @callingname nvarchar(256),
    @language int OUTPUT,
    @queuerang int OUTPUT,
    @holdmusic nvarchar(255) OUTPUT,
    @ringtime int OUTPUT,
    @queueid int OUTPUT,
    @rangmodeannouncement int OUTPUT,
    @offercallback int OUTPUT,
    @callbackinterval int OUTPUT,
    @callbackconnectto nvarchar(255) OUTPUT,
    @callbackannouncement nvarchar(255) OUTPUT,
    @returnval int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    SET @language = 0
    SET @holdmusic = ''
    SET @ringtime = 20
    SET @rangmodeannouncement = 1
    SET @offercallback = 0
    SET @callbackinterval = 90
    SET @callbackconnectto = ''
    SET @callbackannouncement = ''
    SET @returnval = -1
    SELECT @language = language, @holdmusic = isnull(holdmusic, ''), @ringtime = ringtime, @rangmodeannouncement = rankannouncement,
           @offercallback = offercallback, @callbackinterval = callbackinterval, @callbackconnectto = isnull(callbackconnectto, ''),
           @callbackannouncement = isnull(callbackannouncement, ''), @returnval = 0
    FROM dbo.svg_ta_queuenames WHERE queuenameid = @queuenameid
    SELECT @queuerang = count(*) + 1 FROM dbo.svg_ta_queue WHERE queuenameid = @queuenameid AND result = 0 AND disconnectiontime IS NULL
    INSERT INTO dbo.svg_ta_queue (queuenameid, callid, called, [priority], starttime, calling, callingname, result, livedate, queuerang)
    VALUES (@queuenameid, @callid, @called, @priority, getdate(), @calling, @callingname, @result, getdate(), @queuerang)
    SET @queueid = SCOPE_IDENTITY()
    INSERT INTO dbo.svg_ta_queueactual (callid, queuenameid, starttime, calling, callingname) VALUES (@callid, @queuenameid, getdate(), @calling, @callingname)
END
GO

-- ecrvg function 1 with callback=1: the caller left a call-back request; it shows in the visible queue
CREATE PROCEDURE dbo.svg_sp_callbackfromtel
    @callid int,
    @returnval int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @queueid int, @userid int
    SELECT @queueid = max(queueid) FROM dbo.svg_ta_queue WHERE callid = @callid
    SELECT @userid = userid FROM dbo.svg_ta_queue WHERE queueid = @queueid AND result = 2
    UPDATE dbo.svg_ta_queuewaitingusers SET busystate = 0 WHERE userid = @userid
    UPDATE dbo.svg_ta_queue SET result = 1, phone = calling, userid = NULL, disconnectiontime = getdate(), endtime = getdate()
    WHERE queueid = @queueid AND result IN (0, 2)
    DELETE FROM dbo.svg_ta_queueactual WHERE callid = @callid
    DELETE FROM dbo.svg_ta_queueclientrequest WHERE callid = @callid
    SET @returnval = 0
END
GO

-- ecrvg function 1: the call ended; an unanswered call becomes missed, a connected one starts the agent's wrap-up time
CREATE PROCEDURE dbo.svg_sp_disconnectfromtel
    @callid int,
    @returnval int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @queueid int, @userid int, @result int, @wrapuptime int, @aftercalltimemode int
    SELECT @queueid = max(queueid) FROM dbo.svg_ta_queue WHERE callid = @callid
    SELECT @userid = q.userid, @result = q.result, @wrapuptime = n.wrapuptime
    FROM dbo.svg_ta_queue q LEFT JOIN dbo.svg_ta_queuenames n ON n.queuenameid = q.queuenameid
    WHERE q.queueid = @queueid
    SELECT @aftercalltimemode = aftercalltimemode FROM dbo.svg_ta_users WHERE userid = @userid
    UPDATE dbo.svg_ta_queue SET
        result = CASE WHEN result IN (0, 2) THEN CASE WHEN specialrouting > 0 THEN 12 ELSE 11 END ELSE result END,
        disconnectiontime = isnull(disconnectiontime, getdate()), endtime = getdate()
    WHERE queueid = @queueid
    IF @result = 20 OR @result = 2
        UPDATE dbo.svg_ta_queuewaitingusers SET busystate = 0,
               suspendtime = CASE WHEN @result = 20 AND @aftercalltimemode > 0 AND @wrapuptime > 0 THEN dateadd(second, @wrapuptime, getdate()) ELSE suspendtime END
        WHERE userid = @userid
    DELETE FROM dbo.svg_ta_queueactual WHERE callid = @callid
    DELETE FROM dbo.svg_ta_queueclientrequest WHERE callid = @callid
    SET @returnval = 0
END
GO

-- ecrvg function 2: the call was answered by PBX user @connecteduserid
CREATE PROCEDURE dbo.svg_sp_connectfromtelgroupinfo
    @callid int,
    @connecteduserid int,
    @connectedusername nvarchar(256),
    @returnval int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @queueid int, @queuenameid int, @userid int, @outside int = 1
    SELECT @queueid = max(queueid) FROM dbo.svg_ta_queue WHERE callid = @callid
    SELECT @queuenameid = queuenameid FROM dbo.svg_ta_queue WHERE queueid = @queueid
    SELECT @userid = userid FROM dbo.svg_ta_users WHERE swyxuserid = @connecteduserid
    IF @userid IS NULL
        SELECT @userid = userid FROM dbo.svg_ta_users WHERE name = @connectedusername
    IF EXISTS (SELECT userid FROM dbo.svg_ta_queuemembers WHERE userid = @userid AND queuenameid = @queuenameid)
        SET @outside = 0
    UPDATE dbo.svg_ta_queue SET result = 20, connectiontime = getdate(), userid = @userid, connecteduserid = @connecteduserid,
           connectedusername = @connectedusername, connecteduseroutsidevggroup = @outside
    WHERE queueid = @queueid
    UPDATE dbo.svg_ta_queueactual SET connecteduserid = @connecteduserid, connectedusername = @connectedusername WHERE callid = @callid
    UPDATE dbo.svg_ta_queuewaitingusers SET busystate = 1 WHERE userid = @userid
    DELETE FROM dbo.svg_ta_queueclientrequest WHERE callid = @callid
    SET @returnval = 0
END
GO

-- ecrvg function 12: the call is now with another PBX user (e.g. transferred)
CREATE PROCEDURE dbo.svg_sp_updateconnectedinfo
    @callid int,
    @connecteduserid int,
    @connectedusername nvarchar(256),
    @returnval int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @queueid int, @queuenameid int, @userid int, @outside int = 1
    SELECT @queueid = max(queueid) FROM dbo.svg_ta_queue WHERE callid = @callid
    SELECT @queuenameid = queuenameid FROM dbo.svg_ta_queue WHERE queueid = @queueid
    SELECT @userid = userid FROM dbo.svg_ta_users WHERE swyxuserid = @connecteduserid
    IF @userid IS NULL
        SELECT @userid = userid FROM dbo.svg_ta_users WHERE name = @connectedusername
    IF EXISTS (SELECT userid FROM dbo.svg_ta_queuemembers WHERE userid = @userid AND queuenameid = @queuenameid)
        SET @outside = 0
    UPDATE dbo.svg_ta_queue SET userid = @userid, connecteduserid = @connecteduserid, connectedusername = @connectedusername,
           connecteduseroutsidevggroup = @outside
    WHERE queueid = @queueid
    UPDATE dbo.svg_ta_queueactual SET connecteduserid = @connecteduserid, connectedusername = @connectedusername WHERE callid = @callid
    SET @returnval = 0
END
GO

-- ecrvg function 3: the agent the call was offered to did not take it; the call waits again
CREATE PROCEDURE dbo.svg_sp_reactivatefromtel
    @callid int,
    @returnval int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @queueid int, @userid int
    SELECT @queueid = max(queueid) FROM dbo.svg_ta_queue WHERE callid = @callid
    SELECT @userid = userid FROM dbo.svg_ta_queue WHERE queueid = @queueid
    UPDATE dbo.svg_ta_queuewaitingusers SET busystate = 0 WHERE userid = @userid
    UPDATE dbo.svg_ta_queue SET result = 0, userid = NULL, phone = NULL WHERE queueid = @queueid AND result IN (0, 2)
    SET @returnval = 0
END
GO

-- ecrvg function 3 with rejected=true: as above, and the call is not offered to that agent again
CREATE PROCEDURE dbo.svg_sp_reactivaterejectedfromtel
    @callid int,
    @returnval int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @queueid int, @userid int
    SELECT @queueid = max(queueid) FROM dbo.svg_ta_queue WHERE callid = @callid
    SELECT @userid = userid FROM dbo.svg_ta_queue WHERE queueid = @queueid
    UPDATE dbo.svg_ta_queuewaitingusers SET busystate = 0 WHERE userid = @userid
    UPDATE dbo.svg_ta_queue SET result = 0, lastuserid = @userid, lastusermodevalid = getdate(), userid = NULL, phone = NULL
    WHERE queueid = @queueid AND result IN (0, 2)
    SET @returnval = 0
END
GO

-- ecrvg function 4: the next free agent of the call's queue (dispatch order 3, 5, 7; longest idle first)
-- whose queue criteria the call meets.  @phone = the agent's PBX name; without one @waiting is the call's
-- place and routing 2 (maximum waiting time, @phone = its number) or 1 (no agent logged in, @phone = forward number).
-- With @deactivatemode 1 the offered call leaves the visible queue until ecrvg function 3 reactivates it.
CREATE PROCEDURE dbo.svg_sp_waitforuser
    @callid int,
    @deactivatemode int,
    @phone nvarchar(256) OUTPUT,
    @extension nvarchar(256) OUTPUT,
    @waiting int OUTPUT,
    @routing int OUTPUT,
    @ringtime int OUTPUT,
    @calling nvarchar(256) OUTPUT,
    @returnval int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @queueid int, @queuenameid int, @starttime datetime, @lastuserid int, @userid int, @waited int, @inqueue int
    DECLARE @maxwaitingtime int, @maxwaitingtimenumber nvarchar(255), @forward nvarchar(255)
    DECLARE @t2 int, @t3 int, @t4 int, @t5 int, @t6 int
    SELECT @t2 = CAST(settingvalue AS int) FROM dbo.svg_ta_globalsettings WHERE settingname = 'timecriterion2'
    SELECT @t3 = CAST(settingvalue AS int) FROM dbo.svg_ta_globalsettings WHERE settingname = 'timecriterion3'
    SELECT @t4 = CAST(settingvalue AS int) FROM dbo.svg_ta_globalsettings WHERE settingname = 'timecriterion4'
    SELECT @t5 = CAST(settingvalue AS int) FROM dbo.svg_ta_globalsettings WHERE settingname = 'timecriterion5'
    SELECT @t6 = CAST(settingvalue AS int) FROM dbo.svg_ta_globalsettings WHERE settingname = 'timecriterion6'
    SET @phone = ''
    SET @extension = ''
    SET @waiting = 0
    SET @routing = 0
    SET @ringtime = 20
    SET @calling = ''
    SET @returnval = -1
    SELECT @queueid = max(queueid) FROM dbo.svg_ta_queue WHERE callid = @callid
    SELECT @queuenameid = q.queuenameid, @starttime = q.starttime, @calling = isnull(q.calling, ''), @lastuserid = q.lastuserid,
           @ringtime = n.ringtime, @maxwaitingtime = n.maxwaitingtime, @maxwaitingtimenumber = isnull(n.maxwaitingtimenumber, ''),
           @forward = isnull(n.forward_nousernumber, '')
    FROM dbo.svg_ta_queue q INNER JOIN dbo.svg_ta_queuenames n ON n.queuenameid = q.queuenameid
    WHERE q.queueid = @queueid
    IF @queuenameid IS NULL
        RETURN 0
    SET @waited = datediff(second, @starttime, getdate())
    SELECT @inqueue = count(*), @waiting = isnull(sum(CASE WHEN starttime <= @starttime THEN 1 ELSE 0 END), 0) FROM dbo.svg_ta_queue
    WHERE queuenameid = @queuenameid AND result = 0 AND disconnectiontime IS NULL

    SELECT TOP 1 @userid = u.userid, @phone = u.name, @extension = isnull(w.extension, '')
    FROM dbo.svg_ta_queuemembers m
    INNER JOIN dbo.svg_ta_queuewaitingusers w ON w.userid = m.userid
    INNER JOIN dbo.svg_ta_users u ON u.userid = m.userid
    WHERE m.queuenameid = @queuenameid AND m.[priority] > 0 AND u.active = 1 AND w.status = 3 AND w.busystate = 0
      AND (w.suspendtime IS NULL OR w.suspendtime <= getdate()) AND (@lastuserid IS NULL OR m.userid <> @lastuserid)
      AND ((m.mode % 100 < 4 AND (m.mode / 100 < 2 OR m.mode / 100 > 6))
           OR (m.mode % 100 >= 4 AND @inqueue >= m.mode % 100 / 2)
           OR @waited >= CASE m.mode / 100 WHEN 2 THEN @t2 WHEN 3 THEN @t3 WHEN 4 THEN @t4 WHEN 5 THEN @t5 WHEN 6 THEN @t6 ELSE 2000000000 END)
    ORDER BY m.[priority], isnull(w.suspendtime, w.logintime)

    IF @userid IS NOT NULL
    BEGIN
        UPDATE dbo.svg_ta_queue SET userid = @userid, phone = @phone, userrequesttime = getdate(), connectiontry = connectiontry + 1,
               livedate = getdate(), result = CASE WHEN @deactivatemode = 1 THEN 2 ELSE result END
        WHERE queueid = @queueid
        UPDATE dbo.svg_ta_queuewaitingusers SET busystate = 1 WHERE userid = @userid
        SET @returnval = 0
        RETURN 0
    END

    IF @maxwaitingtime > 0 AND @waited >= @maxwaitingtime
    BEGIN
        SET @routing = 2
        SET @phone = @maxwaitingtimenumber
    END
    ELSE IF NOT EXISTS (SELECT m.userid FROM dbo.svg_ta_queuemembers m INNER JOIN dbo.svg_ta_queuewaitingusers w ON w.userid = m.userid
                        WHERE m.queuenameid = @queuenameid AND m.[priority] > 0 AND w.status IN (3, 4, 5))
    BEGIN
        SET @routing = 1
        SET @phone = @forward
    END
    UPDATE dbo.svg_ta_queue SET livedate = getdate(), specialrouting = @routing WHERE queueid = @queueid
    SET @returnval = @routing
END
GO

-- ecrvg function 11: the PBX name of the agent who asked for this call in the visible queue ('' = none)
CREATE PROCEDURE dbo.svg_sp_anyqueueclientrequests
    @callid int,
    @swyxname nvarchar(255) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @userid int, @queueid int
    SET @swyxname = ''
    SELECT TOP 1 @swyxname = isnull(swyxname, ''), @userid = userid FROM dbo.svg_ta_queueclientrequest
    WHERE callid = @callid ORDER BY requestdatetime DESC
    IF @swyxname <> ''
    BEGIN
        SELECT @queueid = max(queueid) FROM dbo.svg_ta_queue WHERE callid = @callid
        UPDATE dbo.svg_ta_queue SET userid = @userid, phone = @swyxname, connectiontry = connectiontry + 1 WHERE queueid = @queueid
        DELETE FROM dbo.svg_ta_queueclientrequest WHERE callid = @callid
    END
END
GO

-- ecrvg function 5: an outgoing call (call-back) from extension @calling to @called with the queue number
-- @wantedphone: logged as the agent's outgoing call; it closes the open call-back proposals of that number
CREATE PROCEDURE dbo.svg_sp_maketb
    @callid int,
    @called nvarchar(64),
    @calling nvarchar(64),
    @wantedphone nvarchar(64),
    @returnval int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @userid int
    SELECT @userid = userid FROM dbo.svg_ta_queuewaitingusers WHERE extension = @calling
    INSERT INTO dbo.svg_ta_usercalls (userid, callid, isoutgoingcall, wasconnected, starttime, callextension, calledextension, peersnumber, logdate)
    VALUES (@userid, @callid, 1, 0, getdate(), @calling, @wantedphone, @called, getdate())
    SELECT @returnval = count(*) FROM dbo.svg_ta_queue WHERE result = 1 AND phone = @called AND (called = @wantedphone OR @wantedphone = '')
    UPDATE dbo.svg_ta_queue SET result = 20, userid = @userid, connectiontime = getdate(), connectedusername = @calling
    WHERE result = 1 AND phone = @called AND (called = @wantedphone OR @wantedphone = '')
END
GO

-- ecrvg function 10: a call on a number that is no queue yet; the number becomes an (inactive) queue
CREATE PROCEDURE dbo.svg_sp_insertintoqueuename
    @callid int,
    @called nvarchar(256),
    @priority int,
    @calling nvarchar(256),
    @callingname nvarchar(256),
    @result int,
    @returnval int OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @queuenameid int
    SELECT @queuenameid = queuenameid FROM dbo.svg_ta_queuenames WHERE queuename = @called
    IF @queuenameid IS NULL
    BEGIN
        INSERT INTO dbo.svg_ta_queuenames (queuename, active) VALUES (@called, 0)
        SET @queuenameid = SCOPE_IDENTITY()
    END
    INSERT INTO dbo.svg_ta_queue (queuenameid, callid, called, [priority], starttime, calling, callingname, result, livedate)
    VALUES (@queuenameid, @callid, @called, @priority, getdate(), @calling, @callingname, @result, getdate())
    SET @returnval = @queuenameid
END
GO

-- ecrvg check_for_usercall: a call attempt of PBX user @swyxuserid reported by the routing script
CREATE PROCEDURE dbo.svg_sp_insertintousercallsfromserver
    @swyxuserid int,
    @callid int,
    @queuenameid int,
    @wasconnected bit,
    @duration int,
    @connectedusername nvarchar(50),
    @phone nvarchar(50),
    @function int
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @userid int
    SELECT @userid = userid FROM dbo.svg_ta_users WHERE swyxuserid = @swyxuserid
    INSERT INTO dbo.svg_ta_usercalls (userid, callid, isoutgoingcall, wasconnected, discreason, starttime, finishedtime,
                                      peersnumber, peerspabxusername, logdate)
    VALUES (@userid, @callid, 0, @wasconnected, @function, dateadd(second, -@duration, getdate()), getdate(),
            @phone, @connectedusername, getdate())
END
GO

-- ecrvg function 4 with ldap=1: the caller's name from the directory of scripts/start.sh ldap
-- (config/ldap); ldapauthorisation 0 binds anonymously, so no ldapusername/ldappassword is read.
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('ldapenableldap', '1')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('ldapserver', '127.0.0.1')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('ldapport', '3389')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('ldapauthorisation', '0')
INSERT INTO dbo.svg_ta_globalsettings (settingname, settingvalue) VALUES ('ldapsearchstring', '(&(ou=contacts)(dc=example)(telephoneNumber={0}))')
GO
