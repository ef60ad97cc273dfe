-- The tables that RemoteDbContext and TasksDbContext map, and the procedures that the repositories CALL.
-- A procedure's parameter is named p_...: a bare name that is also a column's would be read as the parameter.

CREATE TABLE Synagogues (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(200) NOT NULL,
    City_Id INT NOT NULL
);

CREATE TABLE Activities (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Synagogue_Id INT NULL,
    Activity_Type INT NOT NULL,
    Time_Type INT NULL,
    Calc_Value INT NULL,
    Start_Time TIME NULL,
    Active INT NOT NULL
);

CREATE TABLE ActivityTypes (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(200) NULL,
    Section_Id INT NOT NULL,
    ParentRef INT NULL,
    Active BOOLEAN NOT NULL,
    IsExpanded BOOLEAN NOT NULL,
    Details VARCHAR(200) NULL
);

CREATE TABLE Times (
    `Date` VARCHAR(10) PRIMARY KEY,
    HalotHaShachar TIME NULL,
    Sunrise TIME NULL,
    KeriatShema_Magen TIME NULL,
    KeriatShema_Gra TIME NULL,
    BirkotKeriatShema TIME NULL,
    Sunset TIME NULL,
    TzetHakohavim TIME NULL,
    Motzash TIME NULL,
    HadlakatNerot TIME NULL,
    Tzizit VARCHAR(20) NULL,
    Hatsot VARCHAR(20) NULL,
    MinhaGedola VARCHAR(20) NULL,
    MinhaKetana VARCHAR(20) NULL,
    PlagMinha VARCHAR(20) NULL,
    RabenuTam VARCHAR(20) NULL
);

CREATE TABLE Configurations (
    Name VARCHAR(200) PRIMARY KEY,
    Value TEXT NULL
);

CREATE TABLE Messages (
    id INT AUTO_INCREMENT PRIMARY KEY,
    active BOOLEAN NOT NULL,
    start_date DATETIME NOT NULL,
    end_date DATETIME NOT NULL
);

CREATE TABLE Updaters_Permissions (
    Updater_Id INT NOT NULL,
    Synagogue_Id INT NOT NULL
);

CREATE TABLE Tasks (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Active BOOLEAN NOT NULL
);

CREATE TABLE ScheduledMenus (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Active BOOLEAN NOT NULL
);

CREATE PROCEDURE sp_get_synagogues(p_city_id INT)
    SELECT Id, Name FROM Synagogues WHERE City_Id = p_city_id;

CREATE PROCEDURE sp_get_activities(p_activity_type INT)
    SELECT a.Id, s.Name AS Synagogue_Name, a.Start_Time
    FROM Activities a JOIN Synagogues s ON s.Id = a.Synagogue_Id
    WHERE a.Activity_Type = p_activity_type AND a.Active = 1;

CREATE PROCEDURE sp_getSynagogue_activities_inner(p_synagogue_id INT)
    SELECT Id, Synagogue_Id, Activity_Type, Start_Time FROM Activities
    WHERE Synagogue_Id = p_synagogue_id AND Active = 1;

CREATE PROCEDURE sp_activity(p_activity_id INT)
    SELECT Id, Synagogue_Id, Activity_Type, Start_Time FROM Activities WHERE Id = p_activity_id;

CREATE PROCEDURE sp_getMenu(p_section_id INT)
    SELECT Id, Name, Details, ParentRef, IsExpanded FROM ActivityTypes
    WHERE Section_Id = p_section_id AND Active = 1;

CREATE PROCEDURE sp_get_updaters_permissions()
    SELECT Updater_Id, Synagogue_Id FROM Updaters_Permissions;
