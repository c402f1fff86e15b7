-- Schema of every table of the EvneNoEntities model (SQLite stand-in for the SQL Server database).
-- datetime columns use the DATESLASH collation that stubs/SqlServer registers, so they compare with 'yyyy/MM/dd' text.
CREATE TABLE qmATR (
    ATRID INTEGER PRIMARY KEY AUTOINCREMENT,
    AutoTransferRuleID int NOT NULL,
    Priority int NOT NULL,
    SegmentID int NOT NULL,
    ServiceID int NOT NULL,
    TransferSegmentID int NOT NULL,
    TransferServiceID int NOT NULL
);
CREATE TABLE qmAppointment (
    AppointmentID INTEGER PRIMARY KEY AUTOINCREMENT,
    ApointmentName nvarchar,
    AppointmentPerHour int NOT NULL,
    BranchID int NOT NULL,
    BreakEnd time,
    BreakStart time,
    CheckInTime datetime COLLATE DATESLASH NOT NULL,
    EndDate datetime COLLATE DATESLASH NOT NULL,
    IsActive bit NOT NULL,
    SegmentID int NOT NULL,
    ServiceID int NOT NULL,
    StartDate datetime COLLATE DATESLASH NOT NULL
);
CREATE TABLE qmAppointmentDisable (
    AppointmentDisableID INTEGER PRIMARY KEY AUTOINCREMENT,
    DisabledDate datetime COLLATE DATESLASH NOT NULL,
    ScheduleID int NOT NULL
);
CREATE TABLE qmAutoTransferHistory (
    AutoTransferHistoryID INTEGER PRIMARY KEY AUTOINCREMENT,
    ATRID int NOT NULL,
    TicketID int NOT NULL
);
CREATE TABLE qmAutoTransferRule (
    AutoTransferRuleID INTEGER PRIMARY KEY AUTOINCREMENT,
    AutoTransferName nvarchar
);
CREATE TABLE qmBranch (
    BranchID INTEGER PRIMARY KEY AUTOINCREMENT,
    BranchCode nvarchar,
    BranchName nvarchar,
    CentralBranchID int NOT NULL,
    CreationDate datetime COLLATE DATESLASH NOT NULL,
    IPAddress nvarchar,
    PortNumber int
);
CREATE TABLE qmBranchGroup (
    BranchGroupID INTEGER PRIMARY KEY AUTOINCREMENT,
    GroupName nvarchar
);
CREATE TABLE qmBranchGroupMatch (
    BranchGroupMatchID INTEGER PRIMARY KEY AUTOINCREMENT,
    BranchGroupID int NOT NULL,
    BranchID int NOT NULL
);
CREATE TABLE qmChat (
    ChatID INTEGER PRIMARY KEY AUTOINCREMENT,
    Message nvarchar,
    ReceiverTerminalID int NOT NULL,
    ReceiverUserID int NOT NULL,
    SendDate datetime COLLATE DATESLASH NOT NULL,
    SenderTerminalID int NOT NULL,
    SenderUserID int NOT NULL
);
CREATE TABLE qmConfig (
    ConfigID INTEGER PRIMARY KEY AUTOINCREMENT,
    ActiveDirectoryEnabled bit NOT NULL,
    HQIP nvarchar,
    MailAddress nvarchar,
    MailPassword nvarchar,
    MailPort int,
    MailServer nvarchar,
    MobileDescription nvarchar,
    MobileFeedbackOn bit,
    MobileSenderID nvarchar,
    MobileServerKey nvarchar,
    MobileTitle nvarchar,
    PlaceName nvarchar,
    UsePinForADLogin bit,
    VotebookOn bit NOT NULL
);
CREATE TABLE qmConnection (
    ConnectionID INTEGER PRIMARY KEY AUTOINCREMENT,
    DeviceID int NOT NULL,
    DeviceType nvarchar,
    Token nvarchar
);
CREATE TABLE qmCounterDisplay (
    CounterDisplayID INTEGER PRIMARY KEY AUTOINCREMENT,
    ArabicTime int NOT NULL,
    Contrast int NOT NULL,
    DimmingTime int NOT NULL,
    DisplayID int NOT NULL,
    FakeID int NOT NULL,
    FlashCount int NOT NULL,
    InterfaceID int NOT NULL,
    Protocol nvarchar,
    RightToLeft bit NOT NULL,
    ScrollMessageTime int NOT NULL,
    StandartFont bit NOT NULL
);
CREATE TABLE qmCustomer (
    CustomerID INTEGER PRIMARY KEY AUTOINCREMENT,
    Address nvarchar,
    Country nvarchar,
    DeviceToken nvarchar,
    DeviceToken2 nvarchar,
    EMail nvarchar,
    GeneralNote nvarchar,
    Name nvarchar,
    Password nvarchar,
    Phone nvarchar,
    Surname nvarchar,
    UniqueID nvarchar
);
CREATE TABLE qmDSSchedule (
    DSScheduleID INTEGER PRIMARY KEY AUTOINCREMENT,
    DigitalSignageID int NOT NULL,
    ScheduleDSID int NOT NULL
);
CREATE TABLE qmDSTerminal (
    DSTerminalID INTEGER PRIMARY KEY AUTOINCREMENT,
    DigitalSignageID int NOT NULL,
    TerminalID int NOT NULL
);
CREATE TABLE qmDigitalSignage (
    DigitalSignageID INTEGER PRIMARY KEY AUTOINCREMENT,
    BranchID int NOT NULL,
    DigitalSignageLocation nvarchar,
    DigitalSignageName nvarchar,
    IPAddress nvarchar,
    PortNumber int,
    QoSLock bit,
    ScreenDesignID int NOT NULL
);
CREATE TABLE qmGenerateTicketItem (
    GenerateTicketItemID INTEGER PRIMARY KEY AUTOINCREMENT,
    GenerateTicketRuleID int NOT NULL,
    HeaderText nvarchar,
    IsHeader bit NOT NULL,
    OrderNumber int NOT NULL,
    SegmentID int
);
CREATE TABLE qmGenerateTicketRule (
    GenerateTicketRuleID INTEGER PRIMARY KEY AUTOINCREMENT,
    RuleName nvarchar
);
CREATE TABLE qmGenerateTicketTerminal (
    GenerateTicketTerminalID INTEGER PRIMARY KEY AUTOINCREMENT,
    GenerateTicketRuleID int NOT NULL,
    TerminalID int NOT NULL
);
CREATE TABLE qmInterface (
    InterfaceID INTEGER PRIMARY KEY AUTOINCREMENT,
    BranchID int NOT NULL,
    InterfaceName nvarchar,
    IPAddress nvarchar,
    LineNumber int,
    Protocol nvarchar
);
CREATE TABLE qmKiosk (
    KioskID INTEGER PRIMARY KEY AUTOINCREMENT,
    BranchID int NOT NULL,
    IPAddress nvarchar,
    KioskLocation nvarchar,
    KioskName nvarchar,
    PortNumber int,
    QoSLock bit,
    ScreenDesignID int NOT NULL
);
CREATE TABLE qmLicense (
    LicenseID INTEGER PRIMARY KEY AUTOINCREMENT,
    ActivationDate datetime COLLATE DATESLASH NOT NULL,
    FinishDate datetime COLLATE DATESLASH NOT NULL,
    LicenseCode nvarchar,
    LicenseType nvarchar,
    StartDate datetime COLLATE DATESLASH NOT NULL
);
CREATE TABLE qmLimitRule (
    LimitRuleID INTEGER PRIMARY KEY AUTOINCREMENT,
    BranchID int NOT NULL,
    ServiceID int NOT NULL
);
CREATE TABLE qmLog (
    LogID INTEGER PRIMARY KEY AUTOINCREMENT,
    Action nvarchar,
    ActionDate datetime COLLATE DATESLASH NOT NULL,
    TableName nvarchar,
    UserID int
);
CREATE TABLE qmLoginLog (
    LoginLogID INTEGER PRIMARY KEY AUTOINCREMENT,
    AttemptDate datetime COLLATE DATESLASH NOT NULL,
    Process nvarchar,
    Result nvarchar,
    TryPassword nvarchar,
    TryUsername nvarchar,
    UserID int NOT NULL
);
CREATE TABLE qmMDResponsibility (
    MDResponsibilityID INTEGER PRIMARY KEY AUTOINCREMENT,
    ArrowDirection nvarchar,
    FakeID int NOT NULL,
    InterfaceID int NOT NULL,
    MainDisplayID int NOT NULL,
    TerminalID int NOT NULL
);
CREATE TABLE qmMacro (
    MacroID INTEGER PRIMARY KEY AUTOINCREMENT,
    MacroName nvarchar,
    XMLField nvarchar
);
CREATE TABLE qmMainDisplay (
    MainDisplayID INTEGER PRIMARY KEY AUTOINCREMENT,
    ArabicTime int NOT NULL,
    Contrast int NOT NULL,
    DimmingTime int NOT NULL,
    FlashCount int NOT NULL,
    Protocol nvarchar,
    RightToLeft bit NOT NULL,
    RowID int NOT NULL,
    RowPiece int NOT NULL,
    ScrollMessageTime int NOT NULL,
    StandardFont bit NOT NULL
);
CREATE TABLE qmMainDisplayFlash (
    MainDisplayFlashID INTEGER PRIMARY KEY AUTOINCREMENT,
    MainDisplayID int NOT NULL,
    TerminalID int NOT NULL,
    TicketID int NOT NULL
);
CREATE TABLE qmModule (
    ModuleID INTEGER PRIMARY KEY AUTOINCREMENT,
    ModuleName nvarchar,
    ModulePath nvarchar,
    UpModuleID int NOT NULL
);
CREATE TABLE qmModuleDefinition (
    ModuleDefinitionID INTEGER PRIMARY KEY AUTOINCREMENT,
    AuthorizeDate datetime COLLATE DATESLASH NOT NULL,
    AuthorizeUserID int NOT NULL,
    ModuleID int NOT NULL,
    UserRoleID int NOT NULL
);
CREATE TABLE qmReport (
    ReportID INTEGER PRIMARY KEY AUTOINCREMENT,
    ReportName nvarchar,
    ReportXaml nvarchar
);
CREATE TABLE qmReportLog (
    ReportLogID INTEGER PRIMARY KEY AUTOINCREMENT,
    ReportID int NOT NULL,
    RequestTime datetime COLLATE DATESLASH NOT NULL,
    UserID int NOT NULL
);
CREATE TABLE qmSQL (
    SQLID INTEGER PRIMARY KEY AUTOINCREMENT,
    SQLName nvarchar,
    SQLScript nvarchar
);
CREATE TABLE qmScheduleBranch (
    ScheduleBranchID INTEGER PRIMARY KEY AUTOINCREMENT,
    AppointmentScheduleID int NOT NULL,
    BranchID int NOT NULL
);
CREATE TABLE qmScheduleDS (
    ScheduleDS INTEGER PRIMARY KEY AUTOINCREMENT,
    EndDate datetime COLLATE DATESLASH NOT NULL,
    EndScreenDesignID int NOT NULL,
    ScheduleName nvarchar,
    StartDate datetime COLLATE DATESLASH NOT NULL,
    StartScreenDesignID int NOT NULL
);
CREATE TABLE qmScreenDesign (
    ScreenDesignID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreationDate datetime COLLATE DATESLASH NOT NULL,
    DesignName nvarchar,
    DesignSource nvarchar,
    DesignType int,
    LastEditDate datetime COLLATE DATESLASH NOT NULL
);
CREATE TABLE qmSegment (
    SegmentID INTEGER PRIMARY KEY AUTOINCREMENT,
    ATRID int,
    SegmentName nvarchar,
    SegmentPrefix nvarchar,
    SegmentPriority int NOT NULL,
    ServiceID int NOT NULL,
    TicketFinishNumber int NOT NULL,
    TicketStartNumber int
);
CREATE TABLE qmService (
    ServiceID INTEGER PRIMARY KEY AUTOINCREMENT,
    BranchID int NOT NULL,
    Is24Hours bit NOT NULL,
    PauseEnd time NOT NULL,
    PauseStart time NOT NULL,
    Reset2Time time NOT NULL,
    ResetTime time NOT NULL,
    ServiceName nvarchar,
    ServicePrefix nvarchar,
    TicketStartNumber int NOT NULL,
    WorkTimeFinish time NOT NULL,
    WorkTimeStart time NOT NULL
);
CREATE TABLE qmStatus (
    StatusID INTEGER PRIMARY KEY AUTOINCREMENT,
    StatusName nvarchar
);
CREATE TABLE qmStatusTerminal (
    StatusTerminalID INTEGER PRIMARY KEY AUTOINCREMENT,
    StatusID int NOT NULL,
    TerminalID int
);
CREATE TABLE qmSurvey (
    SurveyID INTEGER PRIMARY KEY AUTOINCREMENT,
    BackgroundPicture nvarchar,
    BranchID int NOT NULL,
    CreatedUserID int NOT NULL,
    CreationDate datetime COLLATE DATESLASH NOT NULL,
    IsActive bit NOT NULL,
    SurveyName nvarchar
);
CREATE TABLE qmSurveyAnswer (
    SurveyAnswerID INTEGER PRIMARY KEY AUTOINCREMENT,
    Answer nvarchar,
    DesignXML nvarchar,
    GoToQuestionID int,
    OptionPicture nvarchar,
    OrderNumber int NOT NULL,
    Point int NOT NULL,
    RenderType int NOT NULL,
    SurveyQuestionID int NOT NULL
);
CREATE TABLE qmSurveyBranchMatch (
    SurveyBranchMatchID INTEGER PRIMARY KEY AUTOINCREMENT,
    BranchID int NOT NULL,
    SurveyID int NOT NULL
);
CREATE TABLE qmSurveyFill (
    SurveyFillID INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerID int,
    FinishTime datetime COLLATE DATESLASH,
    StartTime datetime COLLATE DATESLASH NOT NULL,
    SurveyDate nvarchar,
    SurveyID int NOT NULL,
    TicketID int,
    TotalPoint int NOT NULL
);
CREATE TABLE qmSurveyFillAnswer (
    SurveyFillAnswerID INTEGER PRIMARY KEY AUTOINCREMENT,
    CommentText nvarchar,
    FillDateTime datetime COLLATE DATESLASH NOT NULL,
    Point int,
    QuestionID int NOT NULL,
    SurveyAnswerID int NOT NULL,
    SurveyFillID int NOT NULL
);
CREATE TABLE qmSurveyQuestion (
    SurveyQuestionID INTEGER PRIMARY KEY AUTOINCREMENT,
    ImageURL nvarchar,
    IsCommentary bit NOT NULL,
    IsImage bit NOT NULL,
    OrderNumber int NOT NULL,
    Question nvarchar,
    SurveyID int NOT NULL
);
CREATE TABLE qmTerminal (
    TerminalID INTEGER PRIMARY KEY AUTOINCREMENT,
    AutoTransferTerminalID int,
    BranchID int NOT NULL,
    BreakStatusID int NOT NULL,
    CloseStatusID int NOT NULL,
    ExitStatusID int NOT NULL,
    Floor nvarchar,
    IPAddress nvarchar,
    MacroID int,
    NextCallStatusID int NOT NULL,
    NoShowStatusID int NOT NULL,
    ParkStatusID int NOT NULL,
    ReadyStatusID int NOT NULL,
    RecallStatusID int NOT NULL,
    TerminalLocation nvarchar,
    TerminalName nvarchar,
    TerminalNumber int,
    TransferRuleGroupID int NOT NULL,
    TransferStatusID int NOT NULL
);
CREATE TABLE qmTerminalConnection (
    TerminalConnectionID INTEGER PRIMARY KEY AUTOINCREMENT,
    ConnectionID nvarchar,
    TerminalID int NOT NULL,
    UserID int NOT NULL
);
CREATE TABLE qmTicket (
    TicketID INTEGER PRIMARY KEY AUTOINCREMENT,
    AppointmentID int,
    AutoTransferRuleID int,
    BranchID int NOT NULL,
    CalledTerminalID int,
    CalledUserID int,
    CallingTime datetime COLLATE DATESLASH,
    CustomerID int,
    EndTime datetime COLLATE DATESLASH,
    IsPrinted bit NOT NULL,
    NoShow bit NOT NULL,
    PrintTime datetime COLLATE DATESLASH NOT NULL,
    RecallCount int NOT NULL,
    ReservedUserID int NOT NULL,
    ReterminateCount int NOT NULL,
    ReterminateToBranchCount int NOT NULL,
    SegmentID int NOT NULL,
    ServiceID int NOT NULL,
    TicketNote nvarchar,
    TicketNumber int,
    TicketPrefix nvarchar
);
CREATE TABLE qmTicketHistory (
    TicketHistoryID INTEGER PRIMARY KEY AUTOINCREMENT,
    ActionEndTime datetime COLLATE DATESLASH,
    ActionTime datetime COLLATE DATESLASH NOT NULL,
    IsCalled bit,
    TakedAction nvarchar,
    TerminalID int NOT NULL,
    TicketID int
);
CREATE TABLE qmTransfer (
    TransferID INTEGER PRIMARY KEY AUTOINCREMENT,
    FirstCallTime time,
    TerminalID int NOT NULL,
    TicketID int,
    TransferCalled bit,
    TransferCallTime time,
    TransferTerminalID int,
    TransferTime time NOT NULL
);
CREATE TABLE qmTransferRule (
    TransferRuleID INTEGER PRIMARY KEY AUTOINCREMENT,
    IsTerminal bit NOT NULL,
    TransferID int NOT NULL,
    TransferRuleGroupID int NOT NULL
);
CREATE TABLE qmTransferRuleGroup (
    RuleGroup INTEGER PRIMARY KEY AUTOINCREMENT,
    RuleName nvarchar
);
CREATE TABLE qmTransferService (
    TransferServiceID INTEGER PRIMARY KEY AUTOINCREMENT,
    CalledTerminalID int,
    FirstCallTime time,
    TerminalID int NOT NULL,
    TicketID int,
    TransferCalled bit,
    TransferCallTime time,
    TransferSegmentID int,
    TransferTime time NOT NULL
);
CREATE TABLE qmTrigger (
    TriggerID INTEGER PRIMARY KEY AUTOINCREMENT,
    TriggerMessage nvarchar,
    TriggerName nvarchar,
    TriggerSource nvarchar
);
CREATE TABLE qmTriggerCorrespond (
    TriggerCorrespondID INTEGER PRIMARY KEY AUTOINCREMENT,
    SendMail bit NOT NULL,
    SendMobileNotification bit NOT NULL,
    SendSMS bit NOT NULL,
    SendWebNotification bit NOT NULL,
    TriggerID int NOT NULL,
    UserID int NOT NULL
);
CREATE TABLE qmUser (
    UserID INTEGER PRIMARY KEY AUTOINCREMENT,
    Admin bit NOT NULL,
    BranchID int NOT NULL,
    CorporateNumber nvarchar,
    CreatedUserID int NOT NULL,
    CreationDate datetime COLLATE DATESLASH NOT NULL,
    FullName nvarchar,
    Gender nvarchar,
    IsDeleted bit NOT NULL,
    Password nvarchar,
    ProfilePicture nvarchar,
    Username nvarchar,
    UserRoleID int NOT NULL
);
CREATE TABLE qmUserBranch (
    UserBranchID INTEGER PRIMARY KEY AUTOINCREMENT,
    BranchID int NOT NULL,
    CreatedUserID int NOT NULL,
    CreationDate datetime COLLATE DATESLASH NOT NULL,
    UserID int NOT NULL
);
CREATE TABLE qmUserRole (
    UserRoleID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime datetime COLLATE DATESLASH NOT NULL,
    UserRoleName nvarchar
);
CREATE TABLE qmVotebook (
    VotebookID INTEGER PRIMARY KEY AUTOINCREMENT,
    ScreenDesignID int NOT NULL,
    SleepVideoURL nvarchar,
    SurveyID int NOT NULL,
    TriggerTerminalID int,
    VotebookIP nvarchar,
    VotebookName nvarchar
);

-- Seed rows the code expects before any screen can make them (no licence row).
INSERT INTO qmConfig (ConfigID, ActiveDirectoryEnabled, HQIP, MailAddress, MailPassword, MailPort, MailServer, MobileDescription, MobileFeedbackOn, MobileSenderID, MobileServerKey, MobileTitle, PlaceName, UsePinForADLogin, VotebookOn) VALUES (1, 0, '', '', '', 587, '', '', 0, '', '', '', 'EvneNo', 0, 0);
INSERT INTO qmUserRole (UserRoleID, CreateTime, UserRoleName) VALUES (1, '2026-01-01 00:00:00', 'Administrator');
INSERT INTO qmUserRole (UserRoleID, CreateTime, UserRoleName) VALUES (2, '2026-01-01 00:00:00', 'Hard Terminal');
INSERT INTO qmUser (UserID, Admin, BranchID, CorporateNumber, CreatedUserID, CreationDate, FullName, Gender, IsDeleted, Password, ProfilePicture, Username, UserRoleID) VALUES (1, 1, 0, '', 1, '2026-01-01 00:00:00', 'Administrator', '', 0, '8c6976e5b5410415bde908bd4dee15dfb167a9c873fc4bb8a81f6f2ab448a918', '/Upload/Profile/evneno.png', 'admin', 1);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (1, 'Activity', '/Activity', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (2, 'Appointment', '/Appointment', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (3, 'AutoTransferRoute', '/AutoTransferRoute', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (4, 'Branch', '/Branch', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (5, 'BranchGroup', '/BranchGroup', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (6, 'ChangeLanguage', '/ChangeLanguage', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (7, 'ConfigurationManager', '/ConfigurationManager', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (8, 'Configurator', '/Configurator', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (9, 'Customer', '/Customer', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (10, 'Diagnose', '/Diagnose', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (11, 'DigitalSignage', '/DigitalSignage', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (12, 'DigitalSignageDesigner', '/DigitalSignageDesigner', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (13, 'GenerateTicket', '/GenerateTicket', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (14, 'Hardware', '/Hardware', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (15, 'Home', '/Home', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (16, 'KioskDesigner', '/KioskDesigner', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (17, 'License', '/License', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (18, 'Macro', '/Macro', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (19, 'ModuleList', '/ModuleList', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (20, 'Notifications', '/Notifications', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (21, 'Profile', '/Profile', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (22, 'QMSQL', '/QMSQL', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (23, 'Reporter', '/Reporter', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (24, 'Reports', '/Reports', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (25, 'Rule', '/Rule', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (26, 'ScheduleDigitalSignage', '/ScheduleDigitalSignage', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (27, 'ScriptEditor', '/ScriptEditor', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (28, 'Search', '/Search', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (29, 'Segment', '/Segment', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (30, 'Service', '/Service', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (31, 'Session', '/Session', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (32, 'Status', '/Status', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (33, 'Survey', '/Survey', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (34, 'SystemLog', '/SystemLog', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (35, 'Terminal', '/Terminal', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (36, 'TicketDesigner', '/TicketDesigner', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (37, 'User', '/User', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (38, 'UserRole', '/UserRole', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (39, 'VirtualTerminal', '/VirtualTerminal', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (40, 'VirtualVotebook', '/VirtualVotebook', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (41, 'VotebookDesigner', '/VotebookDesigner', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (42, 'WebKeeper', '/WebKeeper', 0);
INSERT INTO qmModule (ModuleID, ModuleName, ModulePath, UpModuleID) VALUES (43, 'WebTerminal', '/WebTerminal', 0);
INSERT INTO qmModuleDefinition (AuthorizeDate, AuthorizeUserID, ModuleID, UserRoleID) SELECT '2026-01-01 00:00:00', 1, ModuleID, 1 FROM qmModule;
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('User Based Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('User Process Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('User Operation Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('User Waiting Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Detailed User Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Service Based Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Service Process Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Service Operation Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Service Waiting Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Detailed Service Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Branch Based Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Branch Process Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Branch Operation Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Branch Waiting Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Detailed Branch Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Terminal Based Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Terminal Process Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Terminal Operation Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Terminal Waiting Time Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Detailed Terminal Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Customer Based Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Customer Visit Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Customer Journey Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('General Detailed Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Detailed Ticket Journey', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Appointment Report', NULL);
INSERT INTO qmReport (ReportName, ReportXaml) VALUES ('Cancelled Appointment Tickets Report', NULL);
