-- The Briritor repository, empty, on PostgreSQL (the driver PostgreSqlDriver/AlfaPostgreSqlDriver).
-- Loaded by README's setup into an empty database:  psql -v ON_ERROR_STOP=1 -d briritor -f this file
-- The tables are those AlfaDatabase.CreateNewSchema makes (in the form the PostgreSQL driver gives
-- them), the class table ALFACLASS with the instance-id counters ALFAINSTID, and the functions and
-- the operator that the core's SQL Server SQL calls (ISNULL, GETDATE, + on strings).
-- Unquoted names: PostgreSQL keeps them in lower case, the driver's readers give them in upper case.
-- No licence row: the licence rules stay in force.

-- the SQL Server functions and operator that given SQL calls
CREATE OR REPLACE FUNCTION isnull(anyelement, anyelement) RETURNS anyelement
    LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp
    LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP::timestamp';
DO $$ BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
        CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
    END IF;
END $$;

-- spReserveInstanceID(class id, count): the counter before the count is added (AlfaPostgreSqlDatabase.CreateSP_ReserveInstanceID)
CREATE OR REPLACE FUNCTION spreserveinstanceid(aclassid integer, acount integer) RETURNS integer
    LANGUAGE plpgsql AS $$
DECLARE OLDID INTEGER;
BEGIN
  SELECT INSTCOUNTER INTO OLDID FROM ALFAINSTID WHERE CLASSID = aClassId FOR UPDATE;
  UPDATE ALFAINSTID SET INSTCOUNTER = INSTCOUNTER + aCount WHERE CLASSID = aClassId;
  RETURN OLDID;
END;
$$;

-- sfBriritorValidateEmail(email): 1 for a plain address (AlfaPostgreSqlDatabase.CreateSF_ValidateEmail)
CREATE OR REPLACE FUNCTION sfbriritorvalidateemail(email character varying) RETURNS integer
    LANGUAGE sql IMMUTABLE AS $_$
  SELECT CASE WHEN email ~ '^[^@\s]+@[^@\s]+\.[^@\s]+$' THEN 1 ELSE 0 END
$_$;

-- the system table (AlfaDbInfo): DBVERSION is what AlfaDatabase.CheckDatabaseCompatibility compares
-- with AlfaDBVersion.Version (AlfaRunTimeEnv.AdbVersion); DBSTATE is DatabaseStates.Active, the state in
-- which users may open the database
CREATE TABLE alfadbsys (
    dbname character varying(32),
    creationdate timestamp,
    dbversion character varying(32),
    progver character varying(32),
    build character varying(32),
    lastaccess timestamp,
    userrightssize integer,
    comments character varying(255),
    multiculture text,
    dbstate character varying(64),
    last_operation character varying(64),
    last_error text,
    configuration character varying(512),
    mmrepo_info text
);
-- MULTICULTURE: the repository's one culture, English (1033), which the web client's User settings offers as
-- its interface language (AlfaMultiCultureManager.MMCultures)
INSERT INTO alfadbsys (dbname, creationdate, dbversion, dbstate, multiculture) VALUES ('BRIRITOR', LOCALTIMESTAMP, '11092001', 'Active',
'<AlfaMultiCultureSettings><AlfaMMCulture BaseCulture="1033" ConfigCulture="1033" IsDefault="true" /></AlfaMultiCultureSettings>');

CREATE TABLE alfa_mminfo (
    mm_guid character varying(64)
);
INSERT INTO alfa_mminfo (mm_guid) VALUES (md5(random()::text));

-- the classes of the meta-model (AlfaDatabase.ReadAllClasses: CLASSDEF is the AlfaClass XML)
CREATE TABLE alfaclass (
    classid integer NOT NULL,
    classname character varying(64) NOT NULL,
    classdef text,
    CONSTRAINT alfaclass_key PRIMARY KEY (classid)
);

-- the instance-id counter of each class
CREATE TABLE alfainstid (
    classid integer NOT NULL,
    instcounter integer NOT NULL,
    CONSTRAINT alfainstid_key PRIMARY KEY (classid)
);

CREATE TABLE relations (
    fromref character varying(20) NOT NULL,
    property character varying(64) NOT NULL,
    toref character varying(20) NOT NULL,
    integrityp integer,
    CONSTRAINT rel_key PRIMARY KEY (fromref, toref, property)
);
CREATE INDEX rel_fromref_key ON relations (fromref);
CREATE INDEX rel_toref_key ON relations (toref);

CREATE TABLE alfa_bindata (
    bindataguid character varying(33) NOT NULL,
    pos integer NOT NULL,
    commited smallint,
    bindata bytea,
    CONSTRAINT id_bindatatbl PRIMARY KEY (bindataguid, pos)
);

CREATE TABLE alfa_mmchanges_log (
    action_time timestamp,
    action character varying(128),
    user_name character varying(256),
    object_type character varying(128),
    object_name character varying(256)
);
CREATE INDEX key_action ON alfa_mmchanges_log (action);
CREATE INDEX key_action_time ON alfa_mmchanges_log (action_time);
CREATE INDEX key_object_type ON alfa_mmchanges_log (object_type);
CREATE INDEX key_user_name ON alfa_mmchanges_log (user_name);

CREATE TABLE alfa_user_audit (
    alfa_wsid character varying(128) NOT NULL,
    alfa_user character varying(64) NOT NULL,
    alfa_tr character varying(33) NOT NULL,
    creation_date timestamp NOT NULL,
    rp_count integer
);
CREATE INDEX audit_tran_key ON alfa_user_audit (alfa_tr);
CREATE INDEX audit_wsid_key ON alfa_user_audit (alfa_wsid);

CREATE TABLE alfa_user_session (
    user_id character varying(64),
    user_type character varying(64),
    prod_type character varying(64),
    prod_id character varying(64),
    session_id character varying(64),
    session_start timestamp,
    session_lastack timestamp
);

CREATE TABLE alfa_userlogin_tracking (
    login_time timestamp,
    user_name character varying(256),
    user_profile character varying(256),
    profile_type character varying(64)
);

CREATE TABLE data_workbench_refs (
    refstr character varying(20) NOT NULL,
    a_key character varying(1024) NOT NULL,
    created_date timestamp NOT NULL
);
CREATE INDEX data_workbench_refs_k1 ON data_workbench_refs (refstr);
CREATE INDEX data_workbench_refs_k2 ON data_workbench_refs (a_key);

CREATE TABLE saas_import_job (
    a_uid character varying(64) NOT NULL,
    username character varying(128) NOT NULL,
    uploadtime timestamp NOT NULL,
    filename character varying(512) NOT NULL,
    a_comment character varying(1902),
    watersign text NOT NULL,
    filecontent bytea,
    jobstatus character varying(64) NOT NULL,
    message character varying(1902),
    runtime timestamp,
    CONSTRAINT saas_import_job_pk PRIMARY KEY (a_uid)
);
CREATE INDEX saas_import_job_k1 ON saas_import_job (username, uploadtime);

-- The system classes that the model source reads at start (AlfaModelSourceManager.Init; the user
-- manager reads ALFA_MANDATE's NAME, ID, SECURITY, DESCRIPTION), each with its instance table
-- (AlfaDatabase.CreateInstanceTable: REFSTR, INSTGUID, the properties, MANDATEMASK, ALFA_INSTID)
-- and its instance-id counter.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (10, 'ALFA_MANDATE',
'<AlfaClass Name="ALFA_MANDATE" Id="10" Caption="Mandate" DBTableName="ALFA_MANDATE" Guid="ALFA_MANDATE" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="Name" Guid="ALFA_MANDATE.NAME" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="ID" TechName="ID" Caption="Id" Guid="ALFA_MANDATE.ID" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="SECURITY" TechName="SECURITY" Caption="Security" Guid="ALFA_MANDATE.SECURITY" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="DESCRIPTION" TechName="DESCRIPTION" Caption="Description" Guid="ALFA_MANDATE.DESCRIPTION" Type="String" Size="255" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (10, 1);
CREATE TABLE alfa_mandate (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(65),
    id integer,
    security character varying(65),
    description character varying(256),
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_mandate_key PRIMARY KEY (alfa_instid)
);

-- The system classes that the console jobs' start reads (AlfaInterface.OpenMS: CreateExpandManager reads
-- the publications, AlfaPublicationManager: REFSTR, NAME, COMMENTS, XMLDEF; the ADIF schemes,
-- ADIF_SchemeManager: NAME, XMLDEF, TYPE, DESCRIPTION), each with its instance table and counter.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (20, 'ALFA_PUBLICATION_DEF',
'<AlfaClass Name="ALFA_PUBLICATION_DEF" Id="20" Caption="ALFA_PUBLICATION_DEF" DBTableName="ALFA_PUBLICATION_DEF" Guid="ALFA_PUBLICATION_DEF" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="ALFA_PUBLICATION_DEF.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="COMMENTS" TechName="COMMENTS" Caption="COMMENTS" Guid="ALFA_PUBLICATION_DEF.COMMENTS" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="XMLDEF" TechName="XMLDEF" Caption="XMLDEF" Guid="ALFA_PUBLICATION_DEF.XMLDEF" Type="Text" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (20, 1);
CREATE TABLE alfa_publication_def (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    comments text,
    xmldef text,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_publication_def_key PRIMARY KEY (alfa_instid)
);

INSERT INTO alfaclass (classid, classname, classdef) VALUES (21, 'ALFA_ADIF_SCHEME',
'<AlfaClass Name="ALFA_ADIF_SCHEME" Id="21" Caption="ALFA_ADIF_SCHEME" DBTableName="ALFA_ADIF_SCHEME" Guid="ALFA_ADIF_SCHEME" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="ALFA_ADIF_SCHEME.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="XMLDEF" TechName="XMLDEF" Caption="XMLDEF" Guid="ALFA_ADIF_SCHEME.XMLDEF" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="TYPE" TechName="TYPE" Caption="TYPE" Guid="ALFA_ADIF_SCHEME.TYPE" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="DESCRIPTION" TechName="DESCRIPTION" Caption="DESCRIPTION" Guid="ALFA_ADIF_SCHEME.DESCRIPTION" Type="Text" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (21, 1);
CREATE TABLE alfa_adif_scheme (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    xmldef text,
    type character varying(65),
    description text,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_adif_scheme_key PRIMARY KEY (alfa_instid)
);


-- The view definition class (AlfaViewManager.VIEW_CLASS: NAME, TYPE, CONTENT) with the meta-model's
-- environment options, its "EnvOptions" row (AlfaEnvOptions.ReadFromDatabase: the AlfaEnvOptions XML in
-- CONTENT): the product version of the meta-model, which the model source's start compares with the
-- running system's (AlfaProductVersion.Version 11.9.2).
INSERT INTO alfaclass (classid, classname, classdef) VALUES (22, 'ALFA_GUIDEF',
'<AlfaClass Name="ALFA_GUIDEF" Id="22" Caption="ALFA_GUIDEF" DBTableName="ALFA_GUIDEF" Guid="ALFA_GUIDEF" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="ALFA_GUIDEF.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="TYPE" TechName="TYPE" Caption="TYPE" Guid="ALFA_GUIDEF.TYPE" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="CONTENT" TechName="CONTENT" Caption="CONTENT" Guid="ALFA_GUIDEF.CONTENT" Type="Text" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (22, 8);
CREATE TABLE alfa_guidef (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    type character varying(65),
    content text,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_guidef_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfa_guidef (refstr, instguid, name, type, content, alfa_instid) VALUES ('22-1-0', md5(random()::text), 'EnvOptions', 'EnvOptions',
'<AlfaEnvOptions><AlfaProductInfo><AlfaProductVersion Major="11" Minor="9" Build="2" /></AlfaProductInfo></AlfaEnvOptions>', 1);
-- The view the web client's start page shows (ADMIN's profile menu names it): PersonList, a view
-- (AlfaViewDef, its XML as AlfaViewManager.SaveInstance writes it) whose one control lists the users
-- of the class Person: a DataSet presentation whose definition is the presentation object Persons
-- (the control's Source); AlfaPresentationDataSet.GetObjectData runs the control's Range as a native
-- query.
INSERT INTO alfa_guidef (refstr, instguid, name, type, content, alfa_instid) VALUES ('22-2-0', md5(random()::text), 'PersonList', 'View',
'<BriritorViewModel><AlfaView Name="PersonList" Type="GraphicView" Caption="Persons">'
'<AlfaControl Name="Persons" Type="Presentation" SubType="DataSet" Source="Persons" Range="SELECT REFSTR, USER_NAME, TECH_NAME FROM PERSON" X="0" Y="0" Width="600" Height="300" />'
'</AlfaView></BriritorViewModel>', 2);
INSERT INTO alfa_guidef (refstr, instguid, name, type, content, alfa_instid) VALUES ('22-3-0', md5(random()::text), 'Persons', 'PresentationObject',
'<BriritorViewModel><AlfaPresentationObject Name="Persons" SubType="DataSet"><Item ClassName="Person" NavigatorView="GraphicView:Person" /></AlfaPresentationObject></BriritorViewModel>', 3);
-- The item view of a Person row: a click on a row of the list (DS_CellNavigation) navigates to the view
-- that the presentation object's item of the row's class names (AlfaPresentationObject.PreprocessNavigationEvent:
-- the Item's NavigatorView, then the class settings' object view), with the row's object as the view's base:
-- Person, a view like PersonList whose data set lists that person's attributes (@BASE, the view's base).
INSERT INTO alfa_guidef (refstr, instguid, name, type, content, alfa_instid) VALUES ('22-7-0', md5(random()::text), 'Person', 'View',
'<BriritorViewModel><AlfaView Name="Person" Type="GraphicView" Caption="Person">'
'<AlfaControl Name="Person" Type="Presentation" SubType="DataSet" Source="Persons" Range="SELECT REFSTR, USER_NAME, TECH_NAME, FIRSTNAME, NAME, EMAIL FROM PERSON WHERE REFSTR = @BASE" X="0" Y="0" Width="600" Height="300" />'
'</AlfaView></BriritorViewModel>', 7);

-- The user class (AlfaUser.AlfaClass "Person") with the properties a named login reads
-- (AlfaUserManager.CheckUser/ReadUser: USER_NAME; AlfaUser.ReadFromInstance: TECH_NAME, TYPE (the UserType
-- number that SaveIntoInstance writes), BatchAccess, LOGINDETAIL; CheckPassword: the login detail's PASSWORD,
-- PASSWORD_ID; the REST API asks ApiAccess; RescanProfiles: PROFILES; the Users panel of 005 and 045 lists
-- FirstName, Name, EMail, DeletionRequested, SUPERUSER, IS_BRIRITOR, EXEC_SELFREFLECTIVE_EVENTS, TeamsUserId
-- and filters on Stereotype; the web client's personal info shows and stores the user's Picture, a blob
-- as the class cursor writes a picture), and one user for the console jobs:
-- BATCH, a named user with batch access (AlfaInterface.Init asks HasBatchAccess) and no password set
-- (CheckPassword takes an empty password against an empty stored one): set one (-alfaLoginPassword then)
-- or remove the row where the repository is shared. And ADMIN, a named user for the web client and the
-- REST API (ApiAccess), password "admin", stored as AlfaUserManager.ChangePassword stores one
-- (AlfaPasswordCryptoUtils.EncryptNewPassword: the salted hash in PASSWORD, its salt in PASSWORD_ID, below),
-- and the API secret that api/token takes as its password in USER_HASH (as the user editor's
-- AlfaTokenGenerator.GetSecretKey makes one: 64 hex digits): change both or remove the row where the
-- repository is shared. No system administrator, no licence.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (23, 'Person',
'<AlfaClass Name="Person" Id="23" Caption="Person" DBTableName="PERSON" Guid="Person" HasTable="true">'
'<AlfaProp Name="USER_NAME" TechName="USER_NAME" Caption="USER_NAME" Guid="Person.USER_NAME" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="TECH_NAME" TechName="TECH_NAME" Caption="TECH_NAME" Guid="Person.TECH_NAME" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="TYPE" TechName="TYPE" Caption="TYPE" Guid="Person.TYPE" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="BatchAccess" TechName="BATCHACCESS" Caption="BatchAccess" Guid="Person.BatchAccess" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="ApiAccess" TechName="APIACCESS" Caption="ApiAccess" Guid="Person.ApiAccess" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="USER_HASH" TechName="USER_HASH" Caption="USER_HASH" Guid="Person.USER_HASH" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="PROFILES" TechName="PROFILES" Caption="PROFILES" Guid="Person.PROFILES" Type="ReferenceArray" IsPersistent="true" />'
'<AlfaProp Name="LOGINDETAIL" TechName="LOGINDETAIL" Caption="LOGINDETAIL" Guid="Person.LOGINDETAIL" Type="Reference" TypeInfo="ALFA_USERLOGIN_DETAIL" IsPersistent="true" />'
'<AlfaProp Name="FirstName" TechName="FIRSTNAME" Caption="FirstName" Guid="Person.FirstName" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="Name" TechName="NAME" Caption="Name" Guid="Person.Name" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="EMail" TechName="EMAIL" Caption="EMail" Guid="Person.EMail" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="Stereotype" TechName="STEREOTYPE" Caption="Stereotype" Guid="Person.Stereotype" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="DeletionRequested" TechName="DELETIONREQUESTED" Caption="DeletionRequested" Guid="Person.DeletionRequested" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="SUPERUSER" TechName="SUPERUSER" Caption="SUPERUSER" Guid="Person.SUPERUSER" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="IS_BRIRITOR" TechName="IS_BRIRITOR" Caption="IS_BRIRITOR" Guid="Person.IS_BRIRITOR" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="EXEC_SELFREFLECTIVE_EVENTS" TechName="EXEC_SELFREFLECTIVE_EVENTS" Caption="EXEC_SELFREFLECTIVE_EVENTS" Guid="Person.EXEC_SELFREFLECTIVE_EVENTS" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="TeamsUserId" TechName="TEAMSUSERID" Caption="TeamsUserId" Guid="Person.TeamsUserId" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="Picture" TechName="PICTURE" Caption="Picture" Guid="Person.Picture" Type="Picture" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (23, 3);
CREATE TABLE person (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    user_name character varying(65),
    tech_name character varying(65),
    type integer,
    batchaccess smallint,
    apiaccess smallint,
    user_hash character varying(256),
    profiles text,
    logindetail character varying(20),
    firstname character varying(65),
    name character varying(65),
    email character varying(256),
    stereotype character varying(65),
    deletionrequested smallint,
    superuser smallint,
    is_briritor smallint,
    exec_selfreflective_events smallint,
    teamsuserid character varying(256),
    picture bytea,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT person_key PRIMARY KEY (alfa_instid)
);
INSERT INTO person (refstr, instguid, user_name, tech_name, type, batchaccess, logindetail, alfa_instid) VALUES ('23-1-0', md5(random()::text), 'BATCH', 'BATCH', 1, 1, '28-1-0', 1);
INSERT INTO person (refstr, instguid, user_name, tech_name, type, apiaccess, user_hash, profiles, logindetail, alfa_instid) VALUES ('23-2-0', md5(random()::text), 'ADMIN', 'ADMIN', 1, 1,
'ccd9227ca8136d9280bf541f3f2b379d26ca41c57c823c825506473726e318b5', ' 27-1-0', '28-2-0', 2);

-- Each user's login detail (AlfaUserManager.CLASS_USERLOGIN_DETAIL, the instance that Person.LOGINDETAIL
-- names): where the class stands, CheckPassword reads the user's PASSWORD and PASSWORD_ID here, and the
-- user panel of 005 and 045 shows LASTLOGIN, joining on USER (in the column A_USER, as the manager's own
-- SQL names it). BATCH's row keeps no password, ADMIN's the salted hash of "admin" with its salt.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (28, 'ALFA_USERLOGIN_DETAIL',
'<AlfaClass Name="ALFA_USERLOGIN_DETAIL" Id="28" Caption="ALFA_USERLOGIN_DETAIL" DBTableName="ALFA_USERLOGIN_DETAIL" Guid="ALFA_USERLOGIN_DETAIL" HasTable="true">'
'<AlfaProp Name="USER" TechName="A_USER" Caption="USER" Guid="ALFA_USERLOGIN_DETAIL.USER" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="LASTLOGIN" TechName="LASTLOGIN" Caption="LASTLOGIN" Guid="ALFA_USERLOGIN_DETAIL.LASTLOGIN" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="PASSWORD" TechName="PASSWORD" Caption="PASSWORD" Guid="ALFA_USERLOGIN_DETAIL.PASSWORD" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="PASSWORD_ID" TechName="PASSWORD_ID" Caption="PASSWORD_ID" Guid="ALFA_USERLOGIN_DETAIL.PASSWORD_ID" Type="String" Size="255" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (28, 3);
CREATE TABLE alfa_userlogin_detail (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    a_user character varying(20),
    lastlogin timestamp,
    password character varying(256),
    password_id character varying(256),
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_userlogin_detail_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfa_userlogin_detail (refstr, instguid, a_user, alfa_instid) VALUES ('28-1-0', md5(random()::text), '23-1-0', 1);
INSERT INTO alfa_userlogin_detail (refstr, instguid, a_user, password, password_id, alfa_instid) VALUES ('28-2-0', md5(random()::text), '23-2-0',
'jJQyXj8EVHY4db+6jdWUcYz2dHUUwLO5OXey53RiH7Y=', 'qZwBjHHPuRMdmjOqewZxvA==', 2);

-- The system users (AlfaSystemUser.CLASS_NAME: the System Users panel lists USER_NAME, EMAIL, FIRSTNAME,
-- LASTNAME): none.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (29, 'ALFA_SYSTEM_USER',
'<AlfaClass Name="ALFA_SYSTEM_USER" Id="29" Caption="ALFA_SYSTEM_USER" DBTableName="ALFA_SYSTEM_USER" Guid="ALFA_SYSTEM_USER" HasTable="true">'
'<AlfaProp Name="USER_NAME" TechName="USER_NAME" Caption="USER_NAME" Guid="ALFA_SYSTEM_USER.USER_NAME" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="EMAIL" TechName="EMAIL" Caption="EMAIL" Guid="ALFA_SYSTEM_USER.EMAIL" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="FIRSTNAME" TechName="FIRSTNAME" Caption="FIRSTNAME" Guid="ALFA_SYSTEM_USER.FIRSTNAME" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="LASTNAME" TechName="LASTNAME" Caption="LASTNAME" Guid="ALFA_SYSTEM_USER.LASTNAME" Type="String" Size="64" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (29, 1);
CREATE TABLE alfa_system_user (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    user_name character varying(65),
    email character varying(256),
    firstname character varying(65),
    lastname character varying(65),
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_system_user_key PRIMARY KEY (alfa_instid)
);

-- The user profile class (AlfaUser.RescanProfiles: the active profiles of the user's PROFILES, NAME,
-- DESCRIPTION, MENU, GUIDE_PAGE, ADMINISTRATIVE; AlfaUserProfile.ReadFromInstance: TYPE, VIEW_SCHEME)
-- with ADMIN's profile: a web login needs one (AlfaModelSource.LoginNamedUser); its menu (ProfileMenu XML)
-- has one first-level item, the view PersonList, where the web client's start page goes
-- (AlfaPresentationManager.CreateDefaultNavigationEvent).
INSERT INTO alfaclass (classid, classname, classdef) VALUES (27, 'ALFA_USERPROFILE',
'<AlfaClass Name="ALFA_USERPROFILE" Id="27" Caption="ALFA_USERPROFILE" DBTableName="ALFA_USERPROFILE" Guid="ALFA_USERPROFILE" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="ALFA_USERPROFILE.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="DESCRIPTION" TechName="DESCRIPTION" Caption="DESCRIPTION" Guid="ALFA_USERPROFILE.DESCRIPTION" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="TYPE" TechName="TYPE" Caption="TYPE" Guid="ALFA_USERPROFILE.TYPE" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="ACTIVE" TechName="ACTIVE" Caption="ACTIVE" Guid="ALFA_USERPROFILE.ACTIVE" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="ADMINISTRATIVE" TechName="ADMINISTRATIVE" Caption="ADMINISTRATIVE" Guid="ALFA_USERPROFILE.ADMINISTRATIVE" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="GUIDE_PAGE" TechName="GUIDE_PAGE" Caption="GUIDE_PAGE" Guid="ALFA_USERPROFILE.GUIDE_PAGE" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="VIEW_SCHEME" TechName="VIEW_SCHEME" Caption="VIEW_SCHEME" Guid="ALFA_USERPROFILE.VIEW_SCHEME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="MENU" TechName="MENU" Caption="MENU" Guid="ALFA_USERPROFILE.MENU" Type="Text" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (27, 2);
CREATE TABLE alfa_userprofile (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    description text,
    type integer,
    active smallint,
    administrative smallint,
    guide_page character varying(256),
    view_scheme character varying(256),
    menu text,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_userprofile_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfa_userprofile (refstr, instguid, name, description, type, active, administrative, view_scheme, menu, alfa_instid) VALUES ('27-1-0', md5(random()::text), 'ADMIN', 'ADMIN', 1, 1, 1, 'Administration',
'<Menu><MenuItem Type="FirstLevelItem" Caption="Persons" Target="PersonList" TargetType="GraphicView" /></Menu>', 1);
-- Its view scheme (VIEW_SCHEME names an AlfaViewScheme of the view definitions, AlfaViewManager.GetViewScheme;
-- a profile chosen by name, as the profile switch and a reload choose it, needs one,
-- AlfaUserManager.SetUserCurrentProfile): Administration, with no customizations.
INSERT INTO alfa_guidef (refstr, instguid, name, type, content, alfa_instid) VALUES ('22-4-0', md5(random()::text), 'Administration', 'ViewScheme',
'<BriritorViewModel><AlfaViewScheme Name="Administration" /></BriritorViewModel>', 4);

-- The content repository items (ViewConfigurationTable.PropNames: the class ALFA_VIEW_CONFIG, the view
-- configurations that ViewConfigurationTable and the content repository item editor write; an item of the
-- repository has CONT_REP_ITEM set and its creator's reference in CREATOR, the users it is shared with in
-- RELATIONS), and the view that the user menu's My content items opens (MastHeadMenuCommands.
-- UserContentRepoItems_ViewName): USER_ContentRepositoryItems, whose one control lists the current user's
-- items (@CURRENT_USER, NativeSqlParser). No items at first.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (60, 'ALFA_VIEW_CONFIG',
'<AlfaClass Name="ALFA_VIEW_CONFIG" Id="60" Caption="ALFA_VIEW_CONFIG" DBTableName="ALFA_VIEW_CONFIG" Guid="ALFA_VIEW_CONFIG" HasTable="true">'
'<AlfaProp Name="USER_REF" TechName="USER_REF" Caption="USER_REF" Guid="ALFA_VIEW_CONFIG.USER_REF" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="VIEW_NAME" TechName="VIEW_NAME" Caption="VIEW_NAME" Guid="ALFA_VIEW_CONFIG.VIEW_NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="VIEW_TYPE" TechName="VIEW_TYPE" Caption="VIEW_TYPE" Guid="ALFA_VIEW_CONFIG.VIEW_TYPE" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="CONFIG_NAME" TechName="CONFIG_NAME" Caption="CONFIG_NAME" Guid="ALFA_VIEW_CONFIG.CONFIG_NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="CAPTION" TechName="CAPTION" Caption="CAPTION" Guid="ALFA_VIEW_CONFIG.CAPTION" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="DESCRIPTION" TechName="DESCRIPTION" Caption="DESCRIPTION" Guid="ALFA_VIEW_CONFIG.DESCRIPTION" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="VIEW_CONFIG" TechName="VIEW_CONFIG" Caption="VIEW_CONFIG" Guid="ALFA_VIEW_CONFIG.VIEW_CONFIG" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="PRES_OBJ_CONFIG" TechName="PRES_OBJ_CONFIG" Caption="PRES_OBJ_CONFIG" Guid="ALFA_VIEW_CONFIG.PRES_OBJ_CONFIG" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="CREATOR" TechName="CREATOR" Caption="CREATOR" Guid="ALFA_VIEW_CONFIG.CREATOR" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="SHARED_WITH" TechName="SHARED_WITH" Caption="SHARED_WITH" Guid="ALFA_VIEW_CONFIG.SHARED_WITH" Type="ReferenceArray" TypeInfo="Person" RefSupport="true" IsPersistent="true" />'
'<AlfaProp Name="PARENT_REP_ITEM" TechName="PARENT_REP_ITEM" Caption="PARENT_REP_ITEM" Guid="ALFA_VIEW_CONFIG.PARENT_REP_ITEM" Type="Reference" TypeInfo="ALFA_VIEW_CONFIG" IsPersistent="true" />'
'<AlfaProp Name="CONT_REP_ITEM" TechName="CONT_REP_ITEM" Caption="CONT_REP_ITEM" Guid="ALFA_VIEW_CONFIG.CONT_REP_ITEM" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="SHARED_WITH_ALL" TechName="SHARED_WITH_ALL" Caption="SHARED_WITH_ALL" Guid="ALFA_VIEW_CONFIG.SHARED_WITH_ALL" Type="Boolean" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (60, 1);
CREATE TABLE alfa_view_config (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    user_ref character varying(65),
    view_name character varying(256),
    view_type character varying(65),
    config_name character varying(256),
    caption character varying(256),
    description text,
    view_config text,
    pres_obj_config text,
    creator character varying(65),
    parent_rep_item character varying(20),
    cont_rep_item smallint,
    shared_with_all smallint,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_view_config_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfa_guidef (refstr, instguid, name, type, content, alfa_instid) VALUES ('22-5-0', md5(random()::text), 'USER_ContentRepositoryItems', 'View',
'<BriritorViewModel><AlfaView Name="USER_ContentRepositoryItems" Type="GraphicView" Caption="My content items">'
'<AlfaControl Name="ContentRepositoryItems" Type="Presentation" SubType="DataSet" Source="USER_ContentRepositoryItems" Range="SELECT REFSTR, CAPTION, VIEW_NAME, VIEW_TYPE, DESCRIPTION FROM ALFA_VIEW_CONFIG WHERE CONT_REP_ITEM = 1 AND CREATOR = @CURRENT_USER" X="0" Y="0" Width="600" Height="300" />'
'</AlfaView></BriritorViewModel>', 5);
INSERT INTO alfa_guidef (refstr, instguid, name, type, content, alfa_instid) VALUES ('22-6-0', md5(random()::text), 'USER_ContentRepositoryItems', 'PresentationObject',
'<BriritorViewModel><AlfaPresentationObject Name="USER_ContentRepositoryItems" SubType="DataSet" /></BriritorViewModel>', 6);

-- The users' settings of the presentation objects (AlfaConfigurationManager.DbTableName: OBJECTNAME,
-- OBJECTTYPE, USERNAME, OBJECTCONF): the web client's start removes the saved state of the main menu.
CREATE TABLE alfa_objectusersettings (
    objectname character varying(512) NOT NULL,
    objecttype character varying(128) NOT NULL,
    username character varying(128) NOT NULL,
    objectconf text,
    CONSTRAINT id_objusrset PRIMARY KEY (objectname, objecttype, username)
);

-- The dashboards (BookmarkDiagram), which the web client's masthead asks for the user's start dashboard
-- (AlfaPresentationApp.HasStartDashboard: NAME, the users in UseForStart, a relation kept in RELATIONS).
-- It starts empty.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (30, 'BookmarkDiagram',
'<AlfaClass Name="BookmarkDiagram" Id="30" Caption="BookmarkDiagram" DBTableName="BOOKMARKDIAGRAM" Guid="BookmarkDiagram" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="BookmarkDiagram.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="UseForStart" TechName="USEFORSTART" Caption="UseForStart" Guid="BookmarkDiagram.UseForStart" Type="Relation" TypeInfo="Person" RefSupport="true" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (30, 1);
CREATE TABLE bookmarkdiagram (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT bookmarkdiagram_key PRIMARY KEY (alfa_instid)
);

-- The internal documents and their folders (AlfaDocMan: a folder's NAME, PATH, PARENT, PROTECTED, CHANGE_DATE;
-- a document's NAME, PATH, PARENT, USER, SIZE, SHOW_NAME, the dates, CATEGORY, the external storage's
-- EXTERNAL_SOURCE_ID, EXTERNAL_SOURCE, and BINDATA, the guid of its content's portions in ALFA_BINDATA
-- (UploadDocument, DownloadDocument); USER in the column DOC_USER, as USER is a keyword of PostgreSQL, SIZE
-- in A_SIZE, the column CheckUploadFiles reads): 052 copies the external documents with their content into
-- a folder, 003 -export's download reads the export's file, 007's ExpiredReportDeletionJob deletes the
-- expired reports. Both start empty.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (41, 'ALFA_IDOC_FOLDER',
'<AlfaClass Name="ALFA_IDOC_FOLDER" Id="41" Caption="ALFA_IDOC_FOLDER" DBTableName="ALFA_IDOC_FOLDER" Guid="ALFA_IDOC_FOLDER" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="ALFA_IDOC_FOLDER.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="PATH" TechName="PATH" Caption="PATH" Guid="ALFA_IDOC_FOLDER.PATH" Type="String" Size="1024" IsPersistent="true" />'
'<AlfaProp Name="PARENT" TechName="PARENT" Caption="PARENT" Guid="ALFA_IDOC_FOLDER.PARENT" Type="Reference" TypeInfo="ALFA_IDOC_FOLDER" IsPersistent="true" />'
'<AlfaProp Name="PROTECTED" TechName="PROTECTED" Caption="PROTECTED" Guid="ALFA_IDOC_FOLDER.PROTECTED" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="CHANGE_DATE" TechName="CHANGE_DATE" Caption="CHANGE_DATE" Guid="ALFA_IDOC_FOLDER.CHANGE_DATE" Type="DateTime" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (41, 1);
CREATE TABLE alfa_idoc_folder (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    path character varying(1025),
    parent character varying(20),
    protected smallint,
    change_date timestamp,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_idoc_folder_key PRIMARY KEY (alfa_instid)
);

INSERT INTO alfaclass (classid, classname, classdef) VALUES (40, 'ALFA_IDOCUMENT',
'<AlfaClass Name="ALFA_IDOCUMENT" Id="40" Caption="ALFA_IDOCUMENT" DBTableName="ALFA_IDOCUMENT" Guid="ALFA_IDOCUMENT" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="ALFA_IDOCUMENT.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="PATH" TechName="PATH" Caption="PATH" Guid="ALFA_IDOCUMENT.PATH" Type="String" Size="1024" IsPersistent="true" />'
'<AlfaProp Name="PARENT" TechName="PARENT" Caption="PARENT" Guid="ALFA_IDOCUMENT.PARENT" Type="Reference" TypeInfo="ALFA_IDOC_FOLDER" IsPersistent="true" />'
'<AlfaProp Name="USER" TechName="DOC_USER" Caption="USER" Guid="ALFA_IDOCUMENT.USER" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="SIZE" TechName="A_SIZE" Caption="SIZE" Guid="ALFA_IDOCUMENT.SIZE" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="SHOW_NAME" TechName="SHOW_NAME" Caption="SHOW_NAME" Guid="ALFA_IDOCUMENT.SHOW_NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="CREATION_DATE" TechName="CREATION_DATE" Caption="CREATION_DATE" Guid="ALFA_IDOCUMENT.CREATION_DATE" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="CHANGE_DATE" TechName="CHANGE_DATE" Caption="CHANGE_DATE" Guid="ALFA_IDOCUMENT.CHANGE_DATE" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="EXPIRE_DATE" TechName="EXPIRE_DATE" Caption="EXPIRE_DATE" Guid="ALFA_IDOCUMENT.EXPIRE_DATE" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="DISK_CREATION_DATE" TechName="DISK_CREATION_DATE" Caption="DISK_CREATION_DATE" Guid="ALFA_IDOCUMENT.DISK_CREATION_DATE" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="DISK_CHANGE_DATE" TechName="DISK_CHANGE_DATE" Caption="DISK_CHANGE_DATE" Guid="ALFA_IDOCUMENT.DISK_CHANGE_DATE" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="CATEGORY" TechName="CATEGORY" Caption="CATEGORY" Guid="ALFA_IDOCUMENT.CATEGORY" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="EXTERNAL_SOURCE_ID" TechName="EXTERNAL_SOURCE_ID" Caption="EXTERNAL_SOURCE_ID" Guid="ALFA_IDOCUMENT.EXTERNAL_SOURCE_ID" Type="String" Size="1024" IsPersistent="true" />'
'<AlfaProp Name="EXTERNAL_SOURCE" TechName="EXTERNAL_SOURCE" Caption="EXTERNAL_SOURCE" Guid="ALFA_IDOCUMENT.EXTERNAL_SOURCE" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="BINDATA" TechName="BINDATA" Caption="BINDATA" Guid="ALFA_IDOCUMENT.BINDATA" Type="Bindata" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (40, 1);
CREATE TABLE alfa_idocument (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    path character varying(1025),
    parent character varying(20),
    doc_user character varying(20),
    a_size integer,
    show_name character varying(256),
    creation_date timestamp,
    change_date timestamp,
    expire_date timestamp,
    disk_creation_date timestamp,
    disk_change_date timestamp,
    category character varying(256),
    external_source_id character varying(1025),
    external_source character varying(256),
    bindata text,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_idocument_key PRIMARY KEY (alfa_instid)
);

-- The instance export definitions (AlfaExportDef.AlfaClassName) that 039_MiteRex exports by name
-- and the publication handlers read: NAME, COMMENTS and the definition as XML in XMLDEF.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (24, 'ALFA_INSTANCE_EXPORT_DEF',
'<AlfaClass Name="ALFA_INSTANCE_EXPORT_DEF" Id="24" Caption="ALFA_INSTANCE_EXPORT_DEF" DBTableName="ALFA_INSTANCE_EXPORT_DEF" Guid="ALFA_INSTANCE_EXPORT_DEF" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="ALFA_INSTANCE_EXPORT_DEF.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="COMMENTS" TechName="COMMENTS" Caption="COMMENTS" Guid="ALFA_INSTANCE_EXPORT_DEF.COMMENTS" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="XMLDEF" TechName="XMLDEF" Caption="XMLDEF" Guid="ALFA_INSTANCE_EXPORT_DEF.XMLDEF" Type="Text" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (24, 1);
CREATE TABLE alfa_instance_export_def (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    comments text,
    xmldef text,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_instance_export_def_key PRIMARY KEY (alfa_instid)
);

-- What the classic web application's start (033 AlfaWebApplication.CreateMainModelSource) reads besides:
-- the assemblies stored in the repository (AlfaProductInfo.GetProductFullVersionText: NAME, DATE; the
-- dynamic code reads BUFFER), and the event bus, whose events left executing by a stopped server the start
-- marks terminated (EventManager.CheckTerminatedEvents: STATE, EXECUTING_SERVER, OCCURRENCE_TIME order;
-- MESSAGE, COMPLETION_TIME written), and with the rest of what Event.PutIntoInstance stores (the event's
-- type, its arguments EVENT_ARGS and SYSTEM_ARGS, ...) and the callback state a waiting job reads
-- (EventManager.CheckWaitEventResult), the jobs the console programs queue (a reference
-- property needs a class in TypeInfo for the queries; the objects of an event may be of any class). Both
-- start empty.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (25, 'ALFA_ASSEMBLY',
'<AlfaClass Name="ALFA_ASSEMBLY" Id="25" Caption="ALFA_ASSEMBLY" DBTableName="ALFA_ASSEMBLY" Guid="ALFA_ASSEMBLY" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="ALFA_ASSEMBLY.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="DATE" TechName="DATE" Caption="DATE" Guid="ALFA_ASSEMBLY.DATE" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="BUFFER" TechName="BUFFER" Caption="BUFFER" Guid="ALFA_ASSEMBLY.BUFFER" Type="ByteArray" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (25, 1);
CREATE TABLE alfa_assembly (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    date timestamp,
    buffer bytea,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_assembly_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfaclass (classid, classname, classdef) VALUES (26, 'ALFA_EVENT_BUS',
'<AlfaClass Name="ALFA_EVENT_BUS" Id="26" Caption="ALFA_EVENT_BUS" DBTableName="ALFA_EVENT_BUS" Guid="ALFA_EVENT_BUS" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="ALFA_EVENT_BUS.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="STATE" TechName="STATE" Caption="STATE" Guid="ALFA_EVENT_BUS.STATE" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="OCCURRENCE_TIME" TechName="OCCURRENCE_TIME" Caption="OCCURRENCE_TIME" Guid="ALFA_EVENT_BUS.OCCURRENCE_TIME" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="EXECUTING_SERVER" TechName="EXECUTING_SERVER" Caption="EXECUTING_SERVER" Guid="ALFA_EVENT_BUS.EXECUTING_SERVER" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="MESSAGE" TechName="MESSAGE" Caption="MESSAGE" Guid="ALFA_EVENT_BUS.MESSAGE" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="COMPLETION_TIME" TechName="COMPLETION_TIME" Caption="COMPLETION_TIME" Guid="ALFA_EVENT_BUS.COMPLETION_TIME" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="COMMENT" TechName="COMMENT" Caption="COMMENT" Guid="ALFA_EVENT_BUS.COMMENT" Type="String" Size="1024" IsPersistent="true" />'
'<AlfaProp Name="EVENT_TYPE" TechName="EVENT_TYPE" Caption="EVENT_TYPE" Guid="ALFA_EVENT_BUS.EVENT_TYPE" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="EVENT_ARGS" TechName="EVENT_ARGS" Caption="EVENT_ARGS" Guid="ALFA_EVENT_BUS.EVENT_ARGS" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="SYSTEM_ARGS" TechName="SYSTEM_ARGS" Caption="SYSTEM_ARGS" Guid="ALFA_EVENT_BUS.SYSTEM_ARGS" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="BASE_OBJECT" TechName="BASE_OBJECT" Caption="BASE_OBJECT" Guid="ALFA_EVENT_BUS.BASE_OBJECT" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="CNTX_OBJECT" TechName="CNTX_OBJECT" Caption="CNTX_OBJECT" Guid="ALFA_EVENT_BUS.CNTX_OBJECT" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="CONNECTION" TechName="CONNECTION" Caption="CONNECTION" Guid="ALFA_EVENT_BUS.CONNECTION" Type="String" Size="20" IsPersistent="true" />'
'<AlfaProp Name="CONNECTION_ARGS" TechName="CONNECTION_ARGS" Caption="CONNECTION_ARGS" Guid="ALFA_EVENT_BUS.CONNECTION_ARGS" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="SENDER" TechName="SENDER" Caption="SENDER" Guid="ALFA_EVENT_BUS.SENDER" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="USER_ID" TechName="USER_ID" Caption="USER_ID" Guid="ALFA_EVENT_BUS.USER_ID" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="USER_INFO" TechName="USER_INFO" Caption="USER_INFO" Guid="ALFA_EVENT_BUS.USER_INFO" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="TRIGGER_TYPE" TechName="TRIGGER_TYPE" Caption="TRIGGER_TYPE" Guid="ALFA_EVENT_BUS.TRIGGER_TYPE" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="NOTIFICATION" TechName="NOTIFICATION" Caption="NOTIFICATION" Guid="ALFA_EVENT_BUS.NOTIFICATION" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="COMPLETION_EVENT" TechName="COMPLETION_EVENT" Caption="COMPLETION_EVENT" Guid="ALFA_EVENT_BUS.COMPLETION_EVENT" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="EXPECTED_EXECUTION_TIME" TechName="EXPECTED_EXECUTION_TIME" Caption="EXPECTED_EXECUTION_TIME" Guid="ALFA_EVENT_BUS.EXPECTED_EXECUTION_TIME" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="REREGISTER_MIN" TechName="REREGISTER_MIN" Caption="REREGISTER_MIN" Guid="ALFA_EVENT_BUS.REREGISTER_MIN" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="RESULT_VISIBLE_RESPONSE" TechName="RESULT_VISIBLE_RESPONSE" Caption="RESULT_VISIBLE_RESPONSE" Guid="ALFA_EVENT_BUS.RESULT_VISIBLE_RESPONSE" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="EXCLUSIVE_DBACCESS" TechName="EXCLUSIVE_DBACCESS" Caption="EXCLUSIVE_DBACCESS" Guid="ALFA_EVENT_BUS.EXCLUSIVE_DBACCESS" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="PRIORITY" TechName="PRIORITY" Caption="PRIORITY" Guid="ALFA_EVENT_BUS.PRIORITY" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="ORIGINATED_USER_REF" TechName="ORIGINATED_USER_REF" Caption="ORIGINATED_USER_REF" Guid="ALFA_EVENT_BUS.ORIGINATED_USER_REF" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="START_TIME" TechName="START_TIME" Caption="START_TIME" Guid="ALFA_EVENT_BUS.START_TIME" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="EXECUTION_TIME" TechName="EXECUTION_TIME" Caption="EXECUTION_TIME" Guid="ALFA_EVENT_BUS.EXECUTION_TIME" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="CALLBACK_STATE" TechName="CALLBACK_STATE" Caption="CALLBACK_STATE" Guid="ALFA_EVENT_BUS.CALLBACK_STATE" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="CALLBACK_MESSAGE" TechName="CALLBACK_MESSAGE" Caption="CALLBACK_MESSAGE" Guid="ALFA_EVENT_BUS.CALLBACK_MESSAGE" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="CALLBACK_TIME" TechName="CALLBACK_TIME" Caption="CALLBACK_TIME" Guid="ALFA_EVENT_BUS.CALLBACK_TIME" Type="DateTime" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (26, 1);
CREATE TABLE alfa_event_bus (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    state character varying(65),
    occurrence_time timestamp,
    executing_server character varying(256),
    message text,
    completion_time timestamp,
    comment character varying(1025),
    event_type character varying(65),
    event_args text,
    system_args text,
    base_object character varying(20),
    cntx_object character varying(20),
    connection character varying(21),
    connection_args text,
    sender character varying(256),
    user_id character varying(256),
    user_info character varying(256),
    trigger_type character varying(65),
    notification character varying(65),
    completion_event character varying(256),
    expected_execution_time integer,
    reregister_min integer,
    result_visible_response smallint,
    exclusive_dbaccess smallint,
    priority integer,
    originated_user_ref character varying(20),
    start_time timestamp,
    execution_time timestamp,
    callback_state character varying(65),
    callback_message text,
    callback_time timestamp,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_event_bus_key PRIMARY KEY (alfa_instid)
);

-- The tables an event reads or writes (EventManager.WriteTablesUsage: one row per table of the event's
-- template and of its -readtables/-writetables/-indextables arguments, its EVENT, TABLE_NAME, USAGE_MODE 1
-- read or 2 write, INDEX_REBUILD; the pending-events query holds an event back while an executing one
-- writes one of its tables). It starts empty.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (46, 'ALFA_EVENT_TABLE',
'<AlfaClass Name="ALFA_EVENT_TABLE" Id="46" Caption="ALFA_EVENT_TABLE" DBTableName="ALFA_EVENT_TABLE" Guid="ALFA_EVENT_TABLE" HasTable="true">'
'<AlfaProp Name="EVENT" TechName="EVENT" Caption="EVENT" Guid="ALFA_EVENT_TABLE.EVENT" Type="Reference" TypeInfo="ALFA_EVENT_BUS" IsPersistent="true" />'
'<AlfaProp Name="TABLE_NAME" TechName="TABLE_NAME" Caption="TABLE_NAME" Guid="ALFA_EVENT_TABLE.TABLE_NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="USAGE_MODE" TechName="USAGE_MODE" Caption="USAGE_MODE" Guid="ALFA_EVENT_TABLE.USAGE_MODE" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="INDEX_REBUILD" TechName="INDEX_REBUILD" Caption="INDEX_REBUILD" Guid="ALFA_EVENT_TABLE.INDEX_REBUILD" Type="Boolean" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (46, 1);
CREATE TABLE alfa_event_table (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    event character varying(20),
    table_name character varying(256),
    usage_mode integer,
    index_rebuild smallint,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_event_table_key PRIMARY KEY (alfa_instid)
);

-- The workflow classes, which every object's rights check asks (AlfaRightsManager.GetInstanceRights:
-- AlfaWorkflowManager.CheckExclusiveEditRights reads WORKFLOWSTEP's REFSTR, EXCLUSIVEEDITRIGHTS, ARTIFACT,
-- STATE and the step's SignOnUsers and SignOffUsers in RELATIONS), in the form the workflow engine reads
-- them (ModelSourceConstants, AlfaWorkflowStep; 070's checks, rescan and step closure): WorkflowBase, the
-- base class without a table whose presence gives a model its workflows; a step's user lists and an
-- event's actors and objects are reference arrays kept in RELATIONS; End in the column A_END, as END is
-- a keyword; an artifact may be of any class, Person stands in its TypeInfo (as in ALFA_EVENT_BUS), and
-- in that of the user groups. They start empty.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (70, 'WorkflowBase', '<AlfaClass Name="WorkflowBase" Id="70" Caption="WorkflowBase" Guid="WorkflowBase" HasTable="false" />');
INSERT INTO alfaclass (classid, classname, classdef) VALUES (71, 'Workflow',
'<AlfaClass Name="Workflow" Id="71" Caption="Workflow" DBTableName="WORKFLOW" Guid="Workflow" HasTable="true">'
'<AlfaProp Name="Name" TechName="NAME" Caption="Name" Guid="Workflow.Name" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="Caption" TechName="CAPTION" Caption="Caption" Guid="Workflow.Caption" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="State" TechName="STATE" Caption="State" Guid="Workflow.State" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="Category" TechName="CATEGORY" Caption="Category" Guid="Workflow.Category" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="Artifact" TechName="ARTIFACT" Caption="Artifact" Guid="Workflow.Artifact" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="Initiator" TechName="INITIATOR" Caption="Initiator" Guid="Workflow.Initiator" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="Owner" TechName="OWNER" Caption="Owner" Guid="Workflow.Owner" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="Template" TechName="TEMPLATE" Caption="Template" Guid="Workflow.Template" Type="Reference" TypeInfo="WorkflowTemplate" IsPersistent="true" />'
'<AlfaProp Name="RuntimeTemplate" TechName="RUNTIMETEMPLATE" Caption="RuntimeTemplate" Guid="Workflow.RuntimeTemplate" Type="Reference" TypeInfo="ALFA_WF_RUNTIMETEMPLATE" IsPersistent="true" />'
'<AlfaProp Name="Locker" TechName="LOCKER" Caption="Locker" Guid="Workflow.Locker" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="ParentStep" TechName="PARENTSTEP" Caption="ParentStep" Guid="Workflow.ParentStep" Type="Reference" TypeInfo="WorkflowStep" IsPersistent="true" />'
'<AlfaProp Name="End" TechName="A_END" Caption="End" Guid="Workflow.End" Type="DateTime" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (71, 1);
CREATE TABLE workflow (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    caption character varying(256),
    state character varying(65),
    category character varying(256),
    artifact character varying(20),
    initiator character varying(20),
    owner character varying(20),
    template character varying(20),
    runtimetemplate character varying(20),
    locker character varying(20),
    parentstep character varying(20),
    a_end timestamp,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT workflow_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfaclass (classid, classname, classdef) VALUES (72, 'WorkflowStep',
'<AlfaClass Name="WorkflowStep" Id="72" Caption="WorkflowStep" DBTableName="WORKFLOWSTEP" Guid="WorkflowStep" HasTable="true">'
'<AlfaProp Name="Name" TechName="NAME" Caption="Name" Guid="WorkflowStep.Name" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="Caption" TechName="CAPTION" Caption="Caption" Guid="WorkflowStep.Caption" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="State" TechName="STATE" Caption="State" Guid="WorkflowStep.State" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="LastError" TechName="LASTERROR" Caption="LastError" Guid="WorkflowStep.LastError" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="NewArtifact" TechName="NEWARTIFACT" Caption="NewArtifact" Guid="WorkflowStep.NewArtifact" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="StartStep" TechName="STARTSTEP" Caption="StartStep" Guid="WorkflowStep.StartStep" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="Confirmable" TechName="CONFIRMABLE" Caption="Confirmable" Guid="WorkflowStep.Confirmable" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="ExclusiveEditRights" TechName="EXCLUSIVEEDITRIGHTS" Caption="ExclusiveEditRights" Guid="WorkflowStep.ExclusiveEditRights" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="ReminderFrequence" TechName="REMINDERFREQUENCE" Caption="ReminderFrequence" Guid="WorkflowStep.ReminderFrequence" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="DueDate" TechName="DUEDATE" Caption="DueDate" Guid="WorkflowStep.DueDate" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="End" TechName="A_END" Caption="End" Guid="WorkflowStep.End" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="Workflow" TechName="WORKFLOW" Caption="Workflow" Guid="WorkflowStep.Workflow" Type="Reference" TypeInfo="Workflow" IsPersistent="true" />'
'<AlfaProp Name="Artifact" TechName="ARTIFACT" Caption="Artifact" Guid="WorkflowStep.Artifact" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="PreviousStep" TechName="PREVIOUSSTEP" Caption="PreviousStep" Guid="WorkflowStep.PreviousStep" Type="Reference" TypeInfo="WorkflowStep" IsPersistent="true" />'
'<AlfaProp Name="Locker" TechName="LOCKER" Caption="Locker" Guid="WorkflowStep.Locker" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="SignOnUsers" TechName="SIGNONUSERS" Caption="SignOnUsers" Guid="WorkflowStep.SignOnUsers" Type="ReferenceArray" TypeInfo="Person" RefSupport="true" IsPersistent="true" />'
'<AlfaProp Name="SignOffUsers" TechName="SIGNOFFUSERS" Caption="SignOffUsers" Guid="WorkflowStep.SignOffUsers" Type="ReferenceArray" TypeInfo="Person" RefSupport="true" IsPersistent="true" />'
'<AlfaProp Name="SignOnUserGroups" TechName="SIGNONUSERGROUPS" Caption="SignOnUserGroups" Guid="WorkflowStep.SignOnUserGroups" Type="ReferenceArray" TypeInfo="Person" RefSupport="true" IsPersistent="true" />'
'<AlfaProp Name="SignOffUserGroups" TechName="SIGNOFFUSERGROUPS" Caption="SignOffUserGroups" Guid="WorkflowStep.SignOffUserGroups" Type="ReferenceArray" TypeInfo="Person" RefSupport="true" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (72, 1);
CREATE TABLE workflowstep (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    caption character varying(256),
    state character varying(65),
    lasterror text,
    newartifact smallint,
    startstep smallint,
    confirmable smallint,
    exclusiveeditrights smallint,
    reminderfrequence integer,
    duedate timestamp,
    a_end timestamp,
    workflow character varying(20),
    artifact character varying(20),
    previousstep character varying(20),
    locker character varying(20),
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT workflowstep_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfaclass (classid, classname, classdef) VALUES (73, 'WorkflowEventTable',
'<AlfaClass Name="WorkflowEventTable" Id="73" Caption="WorkflowEventTable" DBTableName="WORKFLOWEVENTTABLE" Guid="WorkflowEventTable" HasTable="true">'
'<AlfaProp Name="Workflow" TechName="WORKFLOW" Caption="Workflow" Guid="WorkflowEventTable.Workflow" Type="Reference" TypeInfo="Workflow" IsPersistent="true" />'
'<AlfaProp Name="Step" TechName="STEP" Caption="Step" Guid="WorkflowEventTable.Step" Type="Reference" TypeInfo="WorkflowStep" IsPersistent="true" />'
'<AlfaProp Name="Type" TechName="TYPE" Caption="Type" Guid="WorkflowEventTable.Type" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="Actor" TechName="ACTOR" Caption="Actor" Guid="WorkflowEventTable.Actor" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="TimeStamp" TechName="TIMESTAMP" Caption="TimeStamp" Guid="WorkflowEventTable.TimeStamp" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="Message" TechName="MESSAGE" Caption="Message" Guid="WorkflowEventTable.Message" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="AffectedActors" TechName="AFFECTEDACTORS" Caption="AffectedActors" Guid="WorkflowEventTable.AffectedActors" Type="ReferenceArray" TypeInfo="Person" RefSupport="true" IsPersistent="true" />'
'<AlfaProp Name="AffectedObjects" TechName="AFFECTEDOBJECTS" Caption="AffectedObjects" Guid="WorkflowEventTable.AffectedObjects" Type="ReferenceArray" TypeInfo="Person" RefSupport="true" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (73, 1);
CREATE TABLE workfloweventtable (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    workflow character varying(20),
    step character varying(20),
    type character varying(65),
    actor character varying(20),
    timestamp timestamp,
    message text,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT workfloweventtable_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfaclass (classid, classname, classdef) VALUES (74, 'WorkflowTemplate',
'<AlfaClass Name="WorkflowTemplate" Id="74" Caption="WorkflowTemplate" DBTableName="WORKFLOWTEMPLATE" Guid="WorkflowTemplate" HasTable="true">'
'<AlfaProp Name="Name" TechName="NAME" Caption="Name" Guid="WorkflowTemplate.Name" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="XmlDef" TechName="XMLDEF" Caption="XmlDef" Guid="WorkflowTemplate.XmlDef" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="State" TechName="STATE" Caption="State" Guid="WorkflowTemplate.State" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="Owner" TechName="OWNER" Caption="Owner" Guid="WorkflowTemplate.Owner" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (74, 1);
CREATE TABLE workflowtemplate (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    xmldef text,
    state character varying(65),
    owner character varying(20),
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT workflowtemplate_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfaclass (classid, classname, classdef) VALUES (75, 'ALFA_WF_RUNTIMETEMPLATE',
'<AlfaClass Name="ALFA_WF_RUNTIMETEMPLATE" Id="75" Caption="ALFA_WF_RUNTIMETEMPLATE" DBTableName="ALFA_WF_RUNTIMETEMPLATE" Guid="ALFA_WF_RUNTIMETEMPLATE" HasTable="true">'
'<AlfaProp Name="XmlDef" TechName="XMLDEF" Caption="XmlDef" Guid="ALFA_WF_RUNTIMETEMPLATE.XmlDef" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="Template" TechName="TEMPLATE" Caption="Template" Guid="ALFA_WF_RUNTIMETEMPLATE.Template" Type="Reference" TypeInfo="WorkflowTemplate" IsPersistent="true" />'
'<AlfaProp Name="TimeStamp" TechName="TIMESTAMP" Caption="TimeStamp" Guid="ALFA_WF_RUNTIMETEMPLATE.TimeStamp" Type="DateTime" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (75, 1);
CREATE TABLE alfa_wf_runtimetemplate (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    xmldef text,
    template character varying(20),
    timestamp timestamp,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_wf_runtimetemplate_key PRIMARY KEY (alfa_instid)
);

-- The users' permissions (AlfaUserPermissions.ReadFromDatabase: the AlfaUserPermissions XML in CONTENT of
-- the row whose USER is the user; USER in the column A_USER, as USER is a keyword of PostgreSQL) with
-- ADMIN's: the REST methods the SCIM end points of 032 and 033 check (CreateObjects, UpdateObjects,
-- DeleteObjects; the alias file grants them too).
INSERT INTO alfaclass (classid, classname, classdef) VALUES (50, 'ALFA_USER_PERMISSIONS',
'<AlfaClass Name="ALFA_USER_PERMISSIONS" Id="50" Caption="ALFA_USER_PERMISSIONS" DBTableName="ALFA_USER_PERMISSIONS" Guid="ALFA_USER_PERMISSIONS" HasTable="true">'
'<AlfaProp Name="USER" TechName="A_USER" Caption="USER" Guid="ALFA_USER_PERMISSIONS.USER" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="CONTENT" TechName="CONTENT" Caption="CONTENT" Guid="ALFA_USER_PERMISSIONS.CONTENT" Type="Text" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (50, 2);
CREATE TABLE alfa_user_permissions (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    a_user character varying(20),
    content text,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_user_permissions_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfa_user_permissions (refstr, instguid, a_user, content, alfa_instid) VALUES ('50-1-0', md5(random()::text), '23-2-0',
'<AlfaUserPermissions><RestPermissions AllowedMethods="CreateObjects, UpdateObjects, DeleteObjects" /></AlfaUserPermissions>', 1);

-- The users' personal settings (AlfaUserSettings.ReadFromDatabase, which a login runs, and SaveIntoDatabase,
-- which the user settings' save runs: the row whose USER is the user, USER in the column A_USER; the profile
-- and user managers rename DEFAULT_PROFILE; the home page source, AlfaPresentationApp.HomePageSource,
-- HOME_SOURCE); the web client's user settings and personal info create their instance. It starts empty: a
-- user without a row gets the default settings.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (53, 'ALFA_USER_SETTINGS',
'<AlfaClass Name="ALFA_USER_SETTINGS" Id="53" Caption="ALFA_USER_SETTINGS" DBTableName="ALFA_USER_SETTINGS" Guid="ALFA_USER_SETTINGS" HasTable="true">'
'<AlfaProp Name="USER" TechName="A_USER" Caption="USER" Guid="ALFA_USER_SETTINGS.USER" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="SHOW_ACTION_BUTTON" TechName="SHOW_ACTION_BUTTON" Caption="SHOW_ACTION_BUTTON" Guid="ALFA_USER_SETTINGS.SHOW_ACTION_BUTTON" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="COLLAPSE_NAVIGATION_PANEL" TechName="COLLAPSE_NAVIGATION_PANEL" Caption="COLLAPSE_NAVIGATION_PANEL" Guid="ALFA_USER_SETTINGS.COLLAPSE_NAVIGATION_PANEL" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="DEFAULT_PROFILE" TechName="DEFAULT_PROFILE" Caption="DEFAULT_PROFILE" Guid="ALFA_USER_SETTINGS.DEFAULT_PROFILE" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="DEFAULT_THEME" TechName="DEFAULT_THEME" Caption="DEFAULT_THEME" Guid="ALFA_USER_SETTINGS.DEFAULT_THEME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="DEFAULT_CULTURE" TechName="DEFAULT_CULTURE" Caption="DEFAULT_CULTURE" Guid="ALFA_USER_SETTINGS.DEFAULT_CULTURE" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="BOOKMARK_DESKTOP_VIEW_TYPE" TechName="BOOKMARK_DESKTOP_VIEW_TYPE" Caption="BOOKMARK_DESKTOP_VIEW_TYPE" Guid="ALFA_USER_SETTINGS.BOOKMARK_DESKTOP_VIEW_TYPE" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="BUSINESS_GRAPHIC_MODE" TechName="BUSINESS_GRAPHIC_MODE" Caption="BUSINESS_GRAPHIC_MODE" Guid="ALFA_USER_SETTINGS.BUSINESS_GRAPHIC_MODE" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="WFGUI_VERSION" TechName="WFGUI_VERSION" Caption="WFGUI_VERSION" Guid="ALFA_USER_SETTINGS.WFGUI_VERSION" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="COLLABORATION" TechName="COLLABORATION" Caption="COLLABORATION" Guid="ALFA_USER_SETTINGS.COLLABORATION" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="SHOW_RETIRED_OBJECTS" TechName="SHOW_RETIRED_OBJECTS" Caption="SHOW_RETIRED_OBJECTS" Guid="ALFA_USER_SETTINGS.SHOW_RETIRED_OBJECTS" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="SHOW_EMPTY_PROFILE_VALUES" TechName="SHOW_EMPTY_PROFILE_VALUES" Caption="SHOW_EMPTY_PROFILE_VALUES" Guid="ALFA_USER_SETTINGS.SHOW_EMPTY_PROFILE_VALUES" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="SHOW_DIALOG_WHEN_PRINT_DATASET" TechName="SHOW_DIALOG_WHEN_PRINT_DATASET" Caption="SHOW_DIALOG_WHEN_PRINT_DATASET" Guid="ALFA_USER_SETTINGS.SHOW_DIALOG_WHEN_PRINT_DATASET" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="MAX_DS_CELL_TXT_LENGTH" TechName="MAX_DS_CELL_TXT_LENGTH" Caption="MAX_DS_CELL_TXT_LENGTH" Guid="ALFA_USER_SETTINGS.MAX_DS_CELL_TXT_LENGTH" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="COUNTDOWN" TechName="COUNTDOWN" Caption="COUNTDOWN" Guid="ALFA_USER_SETTINGS.COUNTDOWN" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="OBJECT_VALIDATION" TechName="OBJECT_VALIDATION" Caption="OBJECT_VALIDATION" Guid="ALFA_USER_SETTINGS.OBJECT_VALIDATION" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="SHOW_PREVIEW" TechName="SHOW_PREVIEW" Caption="SHOW_PREVIEW" Guid="ALFA_USER_SETTINGS.SHOW_PREVIEW" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="OBJECTVIEW_MODE" TechName="OBJECTVIEW_MODE" Caption="OBJECTVIEW_MODE" Guid="ALFA_USER_SETTINGS.OBJECTVIEW_MODE" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="PERSONAL_PROFILE" TechName="PERSONAL_PROFILE" Caption="PERSONAL_PROFILE" Guid="ALFA_USER_SETTINGS.PERSONAL_PROFILE" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="INCLUDE_FILTER_SUMMARY" TechName="INCLUDE_FILTER_SUMMARY" Caption="INCLUDE_FILTER_SUMMARY" Guid="ALFA_USER_SETTINGS.INCLUDE_FILTER_SUMMARY" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="VALIDATE_IFLOW_DATES" TechName="VALIDATE_IFLOW_DATES" Caption="VALIDATE_IFLOW_DATES" Guid="ALFA_USER_SETTINGS.VALIDATE_IFLOW_DATES" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="ENABLE_SS" TechName="ENABLE_SS" Caption="ENABLE_SS" Guid="ALFA_USER_SETTINGS.ENABLE_SS" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="AUTOMATED_HELP_ENABLED" TechName="AUTOMATED_HELP_ENABLED" Caption="AUTOMATED_HELP_ENABLED" Guid="ALFA_USER_SETTINGS.AUTOMATED_HELP_ENABLED" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="CHECKFEEDBACK_ENABLED" TechName="CHECKFEEDBACK_ENABLED" Caption="CHECKFEEDBACK_ENABLED" Guid="ALFA_USER_SETTINGS.CHECKFEEDBACK_ENABLED" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="FAQBOT_ENABLED" TechName="FAQBOT_ENABLED" Caption="FAQBOT_ENABLED" Guid="ALFA_USER_SETTINGS.FAQBOT_ENABLED" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="FEEDBACKBOT_ENABLED" TechName="FEEDBACKBOT_ENABLED" Caption="FEEDBACKBOT_ENABLED" Guid="ALFA_USER_SETTINGS.FEEDBACKBOT_ENABLED" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="WEBUIPOLLING_ENABLED" TechName="WEBUIPOLLING_ENABLED" Caption="WEBUIPOLLING_ENABLED" Guid="ALFA_USER_SETTINGS.WEBUIPOLLING_ENABLED" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="CAPTURE_TRANS_CONTENT_UILANG" TechName="CAPTURE_TRANS_CONTENT_UILANG" Caption="CAPTURE_TRANS_CONTENT_UILANG" Guid="ALFA_USER_SETTINGS.CAPTURE_TRANS_CONTENT_UILANG" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="PPT_EXPORT_FORMAT" TechName="PPT_EXPORT_FORMAT" Caption="PPT_EXPORT_FORMAT" Guid="ALFA_USER_SETTINGS.PPT_EXPORT_FORMAT" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="MAX_RECENTVISITEDOBJECTS" TechName="MAX_RECENTVISITEDOBJECTS" Caption="MAX_RECENTVISITEDOBJECTS" Guid="ALFA_USER_SETTINGS.MAX_RECENTVISITEDOBJECTS" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="MAX_RECENTVISITEDREPORTS" TechName="MAX_RECENTVISITEDREPORTS" Caption="MAX_RECENTVISITEDREPORTS" Guid="ALFA_USER_SETTINGS.MAX_RECENTVISITEDREPORTS" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="MAX_BACKDATEDAYSVISITTOREPORTS" TechName="MAX_BACKDATEDAYSVISITTOREPORTS" Caption="MAX_BACKDATEDAYSVISITTOREPORTS" Guid="ALFA_USER_SETTINGS.MAX_BACKDATEDAYSVISITTOREPORTS" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="ANIMATED_VISUALIZATIONS" TechName="ANIMATED_VISUALIZATIONS" Caption="ANIMATED_VISUALIZATIONS" Guid="ALFA_USER_SETTINGS.ANIMATED_VISUALIZATIONS" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="WFS_EXPLORER_GROUPBYWFTCAPTION" TechName="WFS_EXPLORER_GROUPBYWFTCAPTION" Caption="WFS_EXPLORER_GROUPBYWFTCAPTION" Guid="ALFA_USER_SETTINGS.WFS_EXPLORER_GROUPBYWFTCAPTION" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="WFS_EXPLORER_MOVETONEXTOPEN" TechName="WFS_EXPLORER_MOVETONEXTOPEN" Caption="WFS_EXPLORER_MOVETONEXTOPEN" Guid="ALFA_USER_SETTINGS.WFS_EXPLORER_MOVETONEXTOPEN" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="WFS_EXPLORER_SORTMODE" TechName="WFS_EXPLORER_SORTMODE" Caption="WFS_EXPLORER_SORTMODE" Guid="ALFA_USER_SETTINGS.WFS_EXPLORER_SORTMODE" Type="Integer" IsPersistent="true" />'
'<AlfaProp Name="HOME_SOURCE" TechName="HOME_SOURCE" Caption="HOME_SOURCE" Guid="ALFA_USER_SETTINGS.HOME_SOURCE" Type="String" Size="64" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (53, 1);
CREATE TABLE alfa_user_settings (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    a_user character varying(20),
    show_action_button smallint,
    collapse_navigation_panel smallint,
    default_profile character varying(256),
    default_theme character varying(256),
    default_culture integer,
    bookmark_desktop_view_type integer,
    business_graphic_mode integer,
    wfgui_version integer,
    collaboration integer,
    show_retired_objects smallint,
    show_empty_profile_values smallint,
    show_dialog_when_print_dataset smallint,
    max_ds_cell_txt_length integer,
    countdown integer,
    object_validation integer,
    show_preview smallint,
    objectview_mode integer,
    personal_profile text,
    include_filter_summary integer,
    validate_iflow_dates smallint,
    enable_ss smallint,
    automated_help_enabled smallint,
    checkfeedback_enabled smallint,
    faqbot_enabled smallint,
    feedbackbot_enabled smallint,
    webuipolling_enabled smallint,
    capture_trans_content_uilang smallint,
    ppt_export_format integer,
    max_recentvisitedobjects integer,
    max_recentvisitedreports integer,
    max_backdatedaysvisittoreports integer,
    animated_visualizations smallint,
    wfs_explorer_groupbywftcaption smallint,
    wfs_explorer_movetonextopen smallint,
    wfs_explorer_sortmode integer,
    home_source character varying(65),
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_user_settings_key PRIMARY KEY (alfa_instid)
);

-- The UI themes (UIThemeManager.ThemeClass: ReadThemeFromDatabase reads NAME, CAPTION, ISDEFAULT, ISACTIVE,
-- ACCESSIBILITY, VISIBILITY, TYPE), which the web client's User settings offers as the user's default theme:
-- Light, the default, and Dark, neither with styles of its own. The style tables are those that
-- ReadUIStyleAttributeDataSet joins (their classes stand nowhere, so the manager reads no style group); empty.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (55, 'ALFA_UI_THEME',
'<AlfaClass Name="ALFA_UI_THEME" Id="55" Caption="ALFA_UI_THEME" DBTableName="ALFA_UI_THEME" Guid="ALFA_UI_THEME" HasTable="true">'
'<AlfaProp Name="NAME" TechName="NAME" Caption="NAME" Guid="ALFA_UI_THEME.NAME" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="CAPTION" TechName="CAPTION" Caption="CAPTION" Guid="ALFA_UI_THEME.CAPTION" Type="String" Size="255" IsPersistent="true" />'
'<AlfaProp Name="ISDEFAULT" TechName="ISDEFAULT" Caption="ISDEFAULT" Guid="ALFA_UI_THEME.ISDEFAULT" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="ISACTIVE" TechName="ISACTIVE" Caption="ISACTIVE" Guid="ALFA_UI_THEME.ISACTIVE" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="ACCESSIBILITY" TechName="ACCESSIBILITY" Caption="ACCESSIBILITY" Guid="ALFA_UI_THEME.ACCESSIBILITY" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="VISIBILITY" TechName="VISIBILITY" Caption="VISIBILITY" Guid="ALFA_UI_THEME.VISIBILITY" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="TYPE" TechName="TYPE" Caption="TYPE" Guid="ALFA_UI_THEME.TYPE" Type="String" Size="64" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (55, 3);
CREATE TABLE alfa_ui_theme (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    name character varying(256),
    caption character varying(256),
    isdefault smallint,
    isactive smallint,
    accessibility character varying(65),
    visibility character varying(65),
    type character varying(65),
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_ui_theme_key PRIMARY KEY (alfa_instid)
);
INSERT INTO alfa_ui_theme (refstr, instguid, name, caption, isdefault, isactive, accessibility, visibility, type, alfa_instid) VALUES
('55-1-0', md5(random()::text), 'Light', 'Light', 1, 1, 'Public', 'Visible', 'Light', 1),
('55-2-0', md5(random()::text), 'Dark', 'Dark', 0, 1, 'Public', 'Visible', 'Dark', 2);
CREATE TABLE alfa_ui_stylegroup (refstr character varying(20));
CREATE TABLE alfa_ui_style (refstr character varying(20), stylegroup character varying(20));
CREATE TABLE alfa_ui_styleattribute (refstr character varying(20), style character varying(20));
CREATE TABLE alfa_ui_styleattributevalue (refstr character varying(20), theme character varying(20), styleattribute character varying(20), a_value text);

-- The users' notifications (UserNotificationsDataSet.CLASS_NAME: DefaultUserEventsStorageManager stores one
-- item per recipient, the user in USER, the caption as FormattedText JSON in CAPTION, COMMENT, CREATION_TIME,
-- READ, the source object in NOTIFICATIONSOURCE, the names of its EventNotificationCategory and
-- EventCompletionStatusType, its actions as JSON in ACTIONS; UserNotificationsManager lists a user's items
-- and sets READ, which the web client's notification box and center show); USER in the column A_USER, as
-- USER is a keyword of PostgreSQL; the source may be of any class, Person stands in its TypeInfo (as in
-- ALFA_EVENT_BUS). It starts empty.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (54, 'USER_NOTIFICATION_ITEM',
'<AlfaClass Name="USER_NOTIFICATION_ITEM" Id="54" Caption="USER_NOTIFICATION_ITEM" DBTableName="USER_NOTIFICATION_ITEM" Guid="USER_NOTIFICATION_ITEM" HasTable="true">'
'<AlfaProp Name="USER" TechName="A_USER" Caption="USER" Guid="USER_NOTIFICATION_ITEM.USER" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="CAPTION" TechName="CAPTION" Caption="CAPTION" Guid="USER_NOTIFICATION_ITEM.CAPTION" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="COMMENT" TechName="COMMENT" Caption="COMMENT" Guid="USER_NOTIFICATION_ITEM.COMMENT" Type="Text" IsPersistent="true" />'
'<AlfaProp Name="CREATION_TIME" TechName="CREATION_TIME" Caption="CREATION_TIME" Guid="USER_NOTIFICATION_ITEM.CREATION_TIME" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="READ" TechName="READ" Caption="READ" Guid="USER_NOTIFICATION_ITEM.READ" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="NOTIFICATIONSOURCE" TechName="NOTIFICATIONSOURCE" Caption="NOTIFICATIONSOURCE" Guid="USER_NOTIFICATION_ITEM.NOTIFICATIONSOURCE" Type="Reference" TypeInfo="Person" IsPersistent="true" />'
'<AlfaProp Name="NOTIFICATIONCATEGORY" TechName="NOTIFICATIONCATEGORY" Caption="NOTIFICATIONCATEGORY" Guid="USER_NOTIFICATION_ITEM.NOTIFICATIONCATEGORY" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="COMPLETIONSTATUSTYPE" TechName="COMPLETIONSTATUSTYPE" Caption="COMPLETIONSTATUSTYPE" Guid="USER_NOTIFICATION_ITEM.COMPLETIONSTATUSTYPE" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="ACTIONS" TechName="ACTIONS" Caption="ACTIONS" Guid="USER_NOTIFICATION_ITEM.ACTIONS" Type="Text" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (54, 1);
CREATE TABLE user_notification_item (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    a_user character varying(20),
    caption text,
    comment text,
    creation_time timestamp,
    read smallint,
    notificationsource character varying(20),
    notificationcategory character varying(65),
    completionstatustype character varying(65),
    actions text,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT user_notification_item_key PRIMARY KEY (alfa_instid)
);

-- The SCIM import's classes (032/033 api/scim: cleanimporttable empties ALFA_EXTERNAL_USER, updateuser and
-- updategroup fill ALFA_EXTERNAL_USER and ALFA_EXTERNAL_USERGROUP from their staging tables), with the
-- columns their SQL names, sizes as the staging tables give them. Both start empty.
INSERT INTO alfaclass (classid, classname, classdef) VALUES (51, 'ALFA_EXTERNAL_USER',
'<AlfaClass Name="ALFA_EXTERNAL_USER" Id="51" Caption="ALFA_EXTERNAL_USER" DBTableName="ALFA_EXTERNAL_USER" Guid="ALFA_EXTERNAL_USER" HasTable="true">'
'<AlfaProp Name="EXTERNALID" TechName="EXTERNALID" Caption="EXTERNALID" Guid="ALFA_EXTERNAL_USER.EXTERNALID" Type="String" Size="36" IsPersistent="true" />'
'<AlfaProp Name="PROVIDERID" TechName="PROVIDERID" Caption="PROVIDERID" Guid="ALFA_EXTERNAL_USER.PROVIDERID" Type="String" Size="32" IsPersistent="true" />'
'<AlfaProp Name="USERNAME" TechName="USERNAME" Caption="USERNAME" Guid="ALFA_EXTERNAL_USER.USERNAME" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="DISPLAYNAME" TechName="DISPLAYNAME" Caption="DISPLAYNAME" Guid="ALFA_EXTERNAL_USER.DISPLAYNAME" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="FAMILYNAME" TechName="FAMILYNAME" Caption="FAMILYNAME" Guid="ALFA_EXTERNAL_USER.FAMILYNAME" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="GIVENNAME" TechName="GIVENNAME" Caption="GIVENNAME" Guid="ALFA_EXTERNAL_USER.GIVENNAME" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="ACTIVE" TechName="ACTIVE" Caption="ACTIVE" Guid="ALFA_EXTERNAL_USER.ACTIVE" Type="Boolean" IsPersistent="true" />'
'<AlfaProp Name="EMAIL" TechName="EMAIL" Caption="EMAIL" Guid="ALFA_EXTERNAL_USER.EMAIL" Type="String" Size="512" IsPersistent="true" />'
'<AlfaProp Name="USERTYPE" TechName="USERTYPE" Caption="USERTYPE" Guid="ALFA_EXTERNAL_USER.USERTYPE" Type="String" Size="32" IsPersistent="true" />'
'<AlfaProp Name="TITLE" TechName="TITLE" Caption="TITLE" Guid="ALFA_EXTERNAL_USER.TITLE" Type="String" Size="128" IsPersistent="true" />'
'<AlfaProp Name="MANAGER" TechName="MANAGER" Caption="MANAGER" Guid="ALFA_EXTERNAL_USER.MANAGER" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="COSTCENTER" TechName="COSTCENTER" Caption="COSTCENTER" Guid="ALFA_EXTERNAL_USER.COSTCENTER" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="DEPARTMENT" TechName="DEPARTMENT" Caption="DEPARTMENT" Guid="ALFA_EXTERNAL_USER.DEPARTMENT" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="DIVISION" TechName="DIVISION" Caption="DIVISION" Guid="ALFA_EXTERNAL_USER.DIVISION" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="EMPLOYEENUMBER" TechName="EMPLOYEENUMBER" Caption="EMPLOYEENUMBER" Guid="ALFA_EXTERNAL_USER.EMPLOYEENUMBER" Type="String" Size="24" IsPersistent="true" />'
'<AlfaProp Name="ORGANIZATION" TechName="ORGANIZATION" Caption="ORGANIZATION" Guid="ALFA_EXTERNAL_USER.ORGANIZATION" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="ADDRESSCOUNTRY" TechName="ADDRESSCOUNTRY" Caption="ADDRESSCOUNTRY" Guid="ALFA_EXTERNAL_USER.ADDRESSCOUNTRY" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="ADDRESSPOSTALCODE" TechName="ADDRESSPOSTALCODE" Caption="ADDRESSPOSTALCODE" Guid="ALFA_EXTERNAL_USER.ADDRESSPOSTALCODE" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="ADDRESSLOCALITY" TechName="ADDRESSLOCALITY" Caption="ADDRESSLOCALITY" Guid="ALFA_EXTERNAL_USER.ADDRESSLOCALITY" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="ADDRESSREGION" TechName="ADDRESSREGION" Caption="ADDRESSREGION" Guid="ALFA_EXTERNAL_USER.ADDRESSREGION" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="ADDRESSSTREET" TechName="ADDRESSSTREET" Caption="ADDRESSSTREET" Guid="ALFA_EXTERNAL_USER.ADDRESSSTREET" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="ADDRESSFORMATTED" TechName="ADDRESSFORMATTED" Caption="ADDRESSFORMATTED" Guid="ALFA_EXTERNAL_USER.ADDRESSFORMATTED" Type="String" Size="128" IsPersistent="true" />'
'<AlfaProp Name="PHONENUMBER" TechName="PHONENUMBER" Caption="PHONENUMBER" Guid="ALFA_EXTERNAL_USER.PHONENUMBER" Type="String" Size="64" IsPersistent="true" />'
'<AlfaProp Name="EMPLOYEEHIREDATE" TechName="EMPLOYEEHIREDATE" Caption="EMPLOYEEHIREDATE" Guid="ALFA_EXTERNAL_USER.EMPLOYEEHIREDATE" Type="DateTime" IsPersistent="true" />'
'<AlfaProp Name="MOBILENUMBER" TechName="MOBILENUMBER" Caption="MOBILENUMBER" Guid="ALFA_EXTERNAL_USER.MOBILENUMBER" Type="String" Size="64" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (51, 1);
CREATE TABLE alfa_external_user (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    externalid character varying(37),
    providerid character varying(33),
    username character varying(65),
    displayname character varying(65),
    familyname character varying(65),
    givenname character varying(65),
    active smallint,
    email character varying(513),
    usertype character varying(33),
    title character varying(129),
    manager character varying(65),
    costcenter character varying(65),
    department character varying(65),
    division character varying(65),
    employeenumber character varying(25),
    organization character varying(65),
    addresscountry character varying(65),
    addresspostalcode character varying(65),
    addresslocality character varying(65),
    addressregion character varying(65),
    addressstreet character varying(65),
    addressformatted character varying(129),
    phonenumber character varying(65),
    employeehiredate timestamp,
    mobilenumber character varying(65),
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_external_user_key PRIMARY KEY (alfa_instid)
);

INSERT INTO alfaclass (classid, classname, classdef) VALUES (52, 'ALFA_EXTERNAL_USERGROUP',
'<AlfaClass Name="ALFA_EXTERNAL_USERGROUP" Id="52" Caption="ALFA_EXTERNAL_USERGROUP" DBTableName="ALFA_EXTERNAL_USERGROUP" Guid="ALFA_EXTERNAL_USERGROUP" HasTable="true">'
'<AlfaProp Name="EXTERNAL_ID" TechName="EXTERNAL_ID" Caption="EXTERNAL_ID" Guid="ALFA_EXTERNAL_USERGROUP.EXTERNAL_ID" Type="String" Size="36" IsPersistent="true" />'
'<AlfaProp Name="GROUP_NAME" TechName="GROUP_NAME" Caption="GROUP_NAME" Guid="ALFA_EXTERNAL_USERGROUP.GROUP_NAME" Type="String" Size="320" IsPersistent="true" />'
'<AlfaProp Name="PROFILE_NAME" TechName="PROFILE_NAME" Caption="PROFILE_NAME" Guid="ALFA_EXTERNAL_USERGROUP.PROFILE_NAME" Type="String" Size="32" IsPersistent="true" />'
'<AlfaProp Name="USER_ID" TechName="USER_ID" Caption="USER_ID" Guid="ALFA_EXTERNAL_USERGROUP.USER_ID" Type="String" Size="36" IsPersistent="true" />'
'<AlfaProp Name="ALFA_PERSON_REFSTR" TechName="ALFA_PERSON_REFSTR" Caption="ALFA_PERSON_REFSTR" Guid="ALFA_EXTERNAL_USERGROUP.ALFA_PERSON_REFSTR" Type="String" Size="19" IsPersistent="true" />'
'<AlfaProp Name="ALFA_PROFILE_REFSTR" TechName="ALFA_PROFILE_REFSTR" Caption="ALFA_PROFILE_REFSTR" Guid="ALFA_EXTERNAL_USERGROUP.ALFA_PROFILE_REFSTR" Type="String" Size="19" IsPersistent="true" />'
'<AlfaProp Name="UPDATE_ALLOWED" TechName="UPDATE_ALLOWED" Caption="UPDATE_ALLOWED" Guid="ALFA_EXTERNAL_USERGROUP.UPDATE_ALLOWED" Type="Boolean" IsPersistent="true" />'
'</AlfaClass>');
INSERT INTO alfainstid (classid, instcounter) VALUES (52, 1);
CREATE TABLE alfa_external_usergroup (
    refstr character varying(20) NOT NULL,
    instguid character varying(33),
    external_id character varying(37),
    group_name character varying(321),
    profile_name character varying(33),
    user_id character varying(37),
    alfa_person_refstr character varying(20),
    alfa_profile_refstr character varying(20),
    update_allowed smallint,
    mandatemask integer,
    alfa_instid integer NOT NULL,
    CONSTRAINT alfa_external_usergroup_key PRIMARY KEY (alfa_instid)
);
