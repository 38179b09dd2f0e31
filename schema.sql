CREATE DATABASE IF NOT EXISTS labsms;
CREATE USER IF NOT EXISTS 'labsms'@'localhost' IDENTIFIED BY 'labsms';
CREATE USER IF NOT EXISTS 'labsms'@'127.0.0.1' IDENTIFIED BY 'labsms';
GRANT ALL ON labsms.* TO 'labsms'@'localhost', 'labsms'@'127.0.0.1';
USE labsms;

-- Lab reports waiting for their SMS; PassID is set once a pass has been handed the row.
CREATE TABLE IF NOT EXISTS sms_tiny (
	LedgerTransactionNO VARCHAR(50) NOT NULL,
	pname VARCHAR(100) NOT NULL,
	Mobileno VARCHAR(20) NOT NULL,
	isActive TINYINT NOT NULL DEFAULT 1,
	ErrorMsg TEXT,
	PassID CHAR(36)
);

-- The SMS queue that another program sends.
CREATE TABLE IF NOT EXISTS sms (
	id INT AUTO_INCREMENT PRIMARY KEY,
	MOBILE_NO VARCHAR(20),
	SMS_TEXT TEXT,
	IsSend TINYINT,
	UserID VARCHAR(50),
	Templateid VARCHAR(50)
);

DROP PROCEDURE IF EXISTS insert_sms_tiny;
DELIMITER //
CREATE PROCEDURE insert_sms_tiny()
BEGIN
	DECLARE pass CHAR(36) DEFAULT UUID();
	UPDATE sms_tiny SET PassID = pass WHERE isActive = 1 AND PassID IS NULL;
	SELECT LedgerTransactionNO, pname, Mobileno FROM sms_tiny WHERE PassID = pass;
END //
DELIMITER ;
