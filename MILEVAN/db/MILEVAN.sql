-- The MILEVAN database the app expects on SQL Server, in MariaDB's dialect (MariaDB stands in
-- for SQL Server here; stubs/mariadb.sh creates database milevan and loads this file).
-- Identifiers and text compare case-insensitively (utf8mb4_general_ci, lower_case_table_names=1).
-- Procedure parameter p_X receives the app's @X (the SqlClient stand-in passes every one, NULL if
-- not sent). Each write branch is one statement, so CALL's rows-affected is that statement's.
--
-- Subject states (customermaster.inward_outward): INWARD = open (OPN tab), HOLD = work done,
-- waiting (HOLD tab), MANAGER = allocated to a manager (MNGR tab), OUTWARD = closed (CLO tab).
-- customermaster.Cname = the user id the subject is allocated to; a user's lists show the rows
-- whose Cname is the user's newdeviceacess.Cname (the user id, stored at registration).
--
-- People and work types are put in by hand, e.g.
--   INSERT INTO usermaster (userid, role) VALUES ('boss', 'MANAGER');          -- a manager
--   INSERT INTO usermaster (userid, manager) VALUES ('ravi', 'boss');         -- an employee of boss
--   INSERT INTO worktype (name) VALUES ('Plumbing');                          -- a work type
--   UPDATE newdeviceacess SET AUTHORITY = 'Yes' WHERE userid = 'ravi';       -- approve a device
-- Registration (UserMaster_SP ICUST) adds a usermaster row with no role: an employee.

CREATE TABLE newdeviceacess (
  deviceid VARCHAR(100), userid VARCHAR(100), Cname VARCHAR(100), tokens VARCHAR(500),
  status VARCHAR(10), AUTHORITY VARCHAR(10)
);

CREATE TABLE usermaster (
  userid VARCHAR(100), username VARCHAR(100), password VARCHAR(100), address VARCHAR(200),
  mobile VARCHAR(50), email VARCHAR(100),
  role VARCHAR(20),       -- 'MANAGER' for a manager, NULL for an employee
  manager VARCHAR(100)    -- an employee's manager (that manager's userid)
);

CREATE TABLE worktype (name VARCHAR(100));

CREATE TABLE customermaster (
  CID INT AUTO_INCREMENT PRIMARY KEY,
  Cname VARCHAR(100), Release_by_yardperson VARCHAR(100), IN_TIME VARCHAR(100),
  CONFARMATION TEXT, PAYMENT_BY TEXT, RECIVED_PERSON VARCHAR(100), ID_PROOF VARCHAR(100),
  out_date VARCHAR(50), in_date DATETIME, inward_outward VARCHAR(10),
  imgData1 LONGBLOB, imgData1PATH VARCHAR(500),
  imgData2 LONGBLOB, imgData2PATH VARCHAR(500),
  imgData3 LONGBLOB, imgData3PATH VARCHAR(500),
  imgData4 LONGBLOB, imgData4PATH VARCHAR(500),
  imgData5 LONGBLOB, imgData5PATH VARCHAR(500),
  imgData6 LONGBLOB, imgData6PATH VARCHAR(500),
  imgData7 LONGBLOB, imgData7PATH VARCHAR(500),
  imgData8 LONGBLOB, imgData8PATH VARCHAR(500),
  imgData9 LONGBLOB, imgData9PATH VARCHAR(500),
  imgData10 LONGBLOB, imgData10PATH VARCHAR(500),
  imgData11 LONGBLOB, imgData11PATH VARCHAR(500),
  imgData12 LONGBLOB, imgData12PATH VARCHAR(500),
  imgData13 LONGBLOB, imgData13PATH VARCHAR(500),
  imgData14 LONGBLOB, imgData14PATH VARCHAR(500),
  imgData15 LONGBLOB, imgData15PATH VARCHAR(500),
  imgData16 LONGBLOB, imgData16PATH VARCHAR(500),
  imgData17 LONGBLOB, imgData17PATH VARCHAR(500),
  imgData18 LONGBLOB, imgData18PATH VARCHAR(500),
  videodata20 LONGBLOB, videodata20PATH VARCHAR(500)
);

CREATE TABLE commentstbl (
  CID VARCHAR(20), ID VARCHAR(20), EMPLOYEENAME VARCHAR(100), comments TEXT,
  xtr1 DATETIME, xtr2 VARCHAR(50), xtr3 VARCHAR(50), in_time VARCHAR(100), roles VARCHAR(50),
  STATUS VARCHAR(1) DEFAULT 'N'   -- 'N' open, 'Y' done
);

CREATE TABLE KEYacess (`KEYs` VARCHAR(500));   -- KEYS is a MariaDB keyword, hence the quotes

DELIMITER //

CREATE PROCEDURE CustomerMaster_SP(
  p_qryflg VARCHAR(50), p_cname VARCHAR(100), p_manager VARCHAR(100), p_cid VARCHAR(20),
  p_out_date VARCHAR(50), p_CONFARMATION TEXT, p_RECIVED_PERSON VARCHAR(100), p_ID_PROOF VARCHAR(100),
  p_Release_by_yardperson VARCHAR(100), p_IN_TIME VARCHAR(100), p_PAYMENT_BY TEXT,
  p_imgData1 LONGBLOB, p_imgData1PATH VARCHAR(500),
  p_imgData2 LONGBLOB, p_imgData2PATH VARCHAR(500),
  p_imgData3 LONGBLOB, p_imgData3PATH VARCHAR(500),
  p_imgData4 LONGBLOB, p_imgData4PATH VARCHAR(500),
  p_imgData5 LONGBLOB, p_imgData5PATH VARCHAR(500),
  p_imgData6 LONGBLOB, p_imgData6PATH VARCHAR(500),
  p_imgData7 LONGBLOB, p_imgData7PATH VARCHAR(500),
  p_imgData8 LONGBLOB, p_imgData8PATH VARCHAR(500),
  p_imgData9 LONGBLOB, p_imgData9PATH VARCHAR(500),
  p_imgData10 LONGBLOB, p_imgData10PATH VARCHAR(500),
  p_imgData11 LONGBLOB, p_imgData11PATH VARCHAR(500),
  p_imgData12 LONGBLOB, p_imgData12PATH VARCHAR(500),
  p_imgData13 LONGBLOB, p_imgData13PATH VARCHAR(500),
  p_imgData14 LONGBLOB, p_imgData14PATH VARCHAR(500),
  p_imgData15 LONGBLOB, p_imgData15PATH VARCHAR(500),
  p_imgData16 LONGBLOB, p_imgData16PATH VARCHAR(500),
  p_imgData17 LONGBLOB, p_imgData17PATH VARCHAR(500),
  p_imgData18 LONGBLOB, p_imgData18PATH VARCHAR(500),
  p_videodata20 LONGBLOB, p_videodata20PATH VARCHAR(500))
BEGIN
  IF p_qryflg = 'getalllist' THEN
    SELECT userid FROM usermaster WHERE ifnull(role, '') <> 'MANAGER' ORDER BY userid;
  ELSEIF p_qryflg = 'getalllistWRK' THEN
    SELECT name FROM worktype ORDER BY name;
  ELSEIF p_qryflg = 'getalllistmanager' THEN
    SELECT userid FROM usermaster WHERE role = 'MANAGER' ORDER BY userid;
  ELSEIF p_qryflg = 'getalllistemptomanager' THEN
    SELECT userid FROM usermaster WHERE manager = p_manager ORDER BY userid;
  ELSEIF p_qryflg = 'getClient' THEN
    SELECT Cname FROM newdeviceacess WHERE userid = p_cname LIMIT 1;
  ELSEIF p_qryflg = 'getcompwiseveh' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'INWARD' AND Cname = p_cname ORDER BY CID DESC;
  ELSEIF p_qryflg = 'getcompwisevehALL' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'INWARD' ORDER BY CID DESC;
  ELSEIF p_qryflg = 'getcompwisevehOUT' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'OUTWARD' AND Cname = p_cname ORDER BY CID DESC;
  ELSEIF p_qryflg = 'getcompwisevehOUTALL' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'OUTWARD' ORDER BY CID DESC;
  ELSEIF p_qryflg = 'getcompwisevehOUTTOP50' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'OUTWARD' AND Cname = p_cname ORDER BY CID DESC LIMIT 50;
  ELSEIF p_qryflg = 'getcompwisevehOUTALLTOP50' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'OUTWARD' ORDER BY CID DESC LIMIT 50;
  ELSEIF p_qryflg = 'HOLDgetcompwiseveh' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'HOLD' AND Cname = p_cname ORDER BY CID DESC;
  ELSEIF p_qryflg = 'HOLDgetcompwisevehALL' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'HOLD' ORDER BY CID DESC;
  ELSEIF p_qryflg = 'HOLDgetcompwisevehMANAGER' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'MANAGER' AND Cname = p_cname ORDER BY CID DESC;
  ELSEIF p_qryflg = 'HOLDgetcompwisevehALLMANAGER' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'MANAGER' ORDER BY CID DESC;
  ELSEIF p_qryflg = 'getcompwisevehBANK' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'INWARD' AND Cname = p_cname ORDER BY CID DESC;
  ELSEIF p_qryflg = 'getcompwisevehOUTBANK' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'OUTWARD' AND Cname = p_cname ORDER BY CID DESC;
  ELSEIF p_qryflg = 'getdataforcapture' THEN
    SELECT CID, PAYMENT_BY, CONFARMATION, imgData16PATH, in_date, Cname, IN_TIME FROM customermaster WHERE inward_outward = 'INWARD' ORDER BY CID DESC;
  ELSEIF p_qryflg = 'getdata' THEN
    SELECT imgData1PATH, imgData2PATH, imgData3PATH, imgData4PATH, imgData5PATH, imgData6PATH, imgData7PATH, imgData8PATH, imgData9PATH, imgData10PATH, imgData11PATH, imgData12PATH, imgData13PATH, imgData14PATH, imgData15PATH, videodata20PATH FROM customermaster WHERE CID = p_cid;
  ELSEIF p_qryflg = 'getdataOUT' THEN
    SELECT imgData16PATH, imgData17PATH, imgData18PATH FROM customermaster WHERE CID = p_cid;
  ELSEIF p_qryflg = 'getclientdetailscompIMG' THEN
    SELECT * FROM customermaster WHERE CID = p_cid;
  ELSEIF p_qryflg = 'subdetails' THEN
    SELECT CONFARMATION, IN_TIME AS in_time, imgData16 AS imgdata16, imgData17 AS imgdata17 FROM customermaster WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata1' THEN
    UPDATE customermaster SET imgData1 = p_imgData1, imgData1PATH = p_imgData1PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata2' THEN
    UPDATE customermaster SET imgData2 = p_imgData2, imgData2PATH = p_imgData2PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata3' THEN
    UPDATE customermaster SET imgData3 = p_imgData3, imgData3PATH = p_imgData3PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata4' THEN
    UPDATE customermaster SET imgData4 = p_imgData4, imgData4PATH = p_imgData4PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata5' THEN
    UPDATE customermaster SET imgData5 = p_imgData5, imgData5PATH = p_imgData5PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata6' THEN
    UPDATE customermaster SET imgData6 = p_imgData6, imgData6PATH = p_imgData6PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata7' THEN
    UPDATE customermaster SET imgData7 = p_imgData7, imgData7PATH = p_imgData7PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata8' THEN
    UPDATE customermaster SET imgData8 = p_imgData8, imgData8PATH = p_imgData8PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata9' THEN
    UPDATE customermaster SET imgData9 = p_imgData9, imgData9PATH = p_imgData9PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata10' THEN
    UPDATE customermaster SET imgData10 = p_imgData10, imgData10PATH = p_imgData10PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata11' THEN
    UPDATE customermaster SET imgData11 = p_imgData11, imgData11PATH = p_imgData11PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata12' THEN
    UPDATE customermaster SET imgData12 = p_imgData12, imgData12PATH = p_imgData12PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata13' THEN
    UPDATE customermaster SET imgData13 = p_imgData13, imgData13PATH = p_imgData13PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata14' THEN
    UPDATE customermaster SET imgData14 = p_imgData14, imgData14PATH = p_imgData14PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata15' THEN
    UPDATE customermaster SET imgData15 = p_imgData15, imgData15PATH = p_imgData15PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata16' THEN
    UPDATE customermaster SET imgData16 = p_imgData16, imgData16PATH = p_imgData16PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata17' THEN
    UPDATE customermaster SET imgData17 = p_imgData17, imgData17PATH = p_imgData17PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'updatedata18' THEN
    UPDATE customermaster SET imgData18 = p_imgData18, imgData18PATH = p_imgData18PATH WHERE CID = p_cid;
  ELSEIF p_qryflg = 'videodata20' THEN
    UPDATE customermaster SET videodata20 = p_videodata20, videodata20PATH = p_videodata20PATH WHERE CID = p_cid;
  ELSEIF p_qryflg IN ('updateonout', 'updateonoutreco') AND ifnull(p_cid, '') = '' THEN
    -- direct work allocation: new subject for the employee (reco: with voice note)
    INSERT INTO customermaster (Cname, Release_by_yardperson, IN_TIME, CONFARMATION, PAYMENT_BY, RECIVED_PERSON, ID_PROOF, out_date, imgData16, imgData16PATH, imgData17, inward_outward, in_date)
    VALUES (p_Release_by_yardperson, p_Release_by_yardperson, p_IN_TIME, p_CONFARMATION, p_PAYMENT_BY, p_RECIVED_PERSON, p_ID_PROOF, p_out_date, p_imgData16, p_imgData16PATH, p_imgData17, 'INWARD', now());
  ELSEIF p_qryflg = 'updateonout' THEN
    -- vehicle exit
    UPDATE customermaster SET out_date = p_out_date, CONFARMATION = p_CONFARMATION, RECIVED_PERSON = p_RECIVED_PERSON,
      ID_PROOF = p_ID_PROOF, Release_by_yardperson = p_Release_by_yardperson, PAYMENT_BY = p_PAYMENT_BY, inward_outward = 'OUTWARD'
    WHERE CID = p_cid;
  ELSEIF p_qryflg IN ('updateonoutMANAGER', 'updateonoutrecoMANAGER') THEN
    -- manager work allocation: new subject waiting in the manager's MNGR list
    INSERT INTO customermaster (Cname, Release_by_yardperson, IN_TIME, CONFARMATION, PAYMENT_BY, RECIVED_PERSON, ID_PROOF, out_date, imgData16, imgData16PATH, imgData17, inward_outward, in_date)
    VALUES (p_Release_by_yardperson, p_Release_by_yardperson, p_IN_TIME, p_CONFARMATION, p_PAYMENT_BY, p_RECIVED_PERSON, p_ID_PROOF, p_out_date, p_imgData16, p_imgData16PATH, p_imgData17, 'MANAGER', now());
  ELSEIF p_qryflg IN ('updateonoutMANAGERtoemp', 'updateonoutrecoMANAGERtoemp') THEN
    -- manager hands the subject to an employee; photo/voice kept unless a new one is sent
    UPDATE customermaster SET Cname = p_Release_by_yardperson, Release_by_yardperson = p_Release_by_yardperson, IN_TIME = p_IN_TIME,
      CONFARMATION = p_CONFARMATION, PAYMENT_BY = p_PAYMENT_BY, imgData16 = ifnull(p_imgData16, imgData16),
      imgData16PATH = ifnull(nullif(p_imgData16PATH, ''), imgData16PATH), imgData17 = ifnull(p_imgData17, imgData17), inward_outward = 'INWARD'
    WHERE CID = p_cid;
  ELSEIF p_qryflg IN ('updateonoutCOMMETS', 'updateonoutCOMMETSimg', 'updateonoutCOMMETSRECO', 'updateonoutCOMMETSRECOWITHIMG') THEN
    -- comment on the subject; photo/voice kept unless a new one is sent
    UPDATE customermaster SET PAYMENT_BY = p_PAYMENT_BY, imgData16 = ifnull(p_imgData16, imgData16),
      imgData16PATH = ifnull(nullif(p_imgData16PATH, ''), imgData16PATH), imgData17 = ifnull(p_imgData17, imgData17)
    WHERE CID = p_cid;
  ELSEIF p_qryflg = 'UPDATESINGLEMP' THEN
    UPDATE customermaster SET Cname = p_Release_by_yardperson, Release_by_yardperson = p_Release_by_yardperson WHERE CID = p_cid;
  END IF;
END //

CREATE PROCEDURE UserMaster_SP(
  p_qryflg VARCHAR(50), p_UserId VARCHAR(100), p_UserName VARCHAR(100), p_Password VARCHAR(100),
  p_Address VARCHAR(200), p_Mobile VARCHAR(50), p_Email VARCHAR(100))
BEGIN
  IF p_qryflg = 'ICUST' THEN
    INSERT INTO usermaster (userid, username, password, address, mobile, email)
    VALUES (p_UserId, p_UserName, p_Password, p_Address, p_Mobile, p_Email);
  ELSEIF p_qryflg = 'chkuser' THEN
    SELECT userid FROM usermaster WHERE userid = p_UserId;
  END IF;
END //

DELIMITER ;
