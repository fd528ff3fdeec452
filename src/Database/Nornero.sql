-- Nornero: the tables the EDC controllers read and write, and the stored procedures they call (SQL Server, T-SQL).
CREATE TABLE tbl_user (
 user_no varchar(20) NOT NULL PRIMARY KEY,
 auth_token varchar(100) NULL,
 isactive bit NOT NULL DEFAULT 1
)
CREATE TABLE tbl_provider (
 provider_code varchar(20) NOT NULL PRIMARY KEY,
 st bit NOT NULL DEFAULT 1
)
CREATE TABLE tbl_provider_edc (
 user_no varchar(20) NOT NULL,
 provider_code varchar(20) NOT NULL
)
CREATE TABLE tbl_customer_holding (
 kd_holding varchar(20) NOT NULL PRIMARY KEY,
 nm_holding varchar(100) NULL
)
CREATE TABLE tbl_customer (
 kd_cus varchar(20) NOT NULL PRIMARY KEY,
 nm_cus varchar(100) NULL,
 kd_holding varchar(20) NULL,
 is_tax_calculation bit NOT NULL DEFAULT 0
)
CREATE TABLE tbl_membership (
 member_no varchar(20) NOT NULL PRIMARY KEY,
 emp_no varchar(20) NULL,
 no_kartu varchar(30) NULL,
 no_ktp varchar(30) NULL,
 email varchar(100) NULL,
 phone varchar(30) NULL,
 member_name varchar(100) NULL,
 kd_cus varchar(20) NULL,
 kd_paket varchar(20) NULL,
 sta_member int NULL,
 birth_date datetime NULL,
 sex char(1) NULL,
 createddate datetime NULL,
 modby varchar(20) NULL,
 moddate datetime NULL
)
CREATE TABLE tbl_finger_photo (
 member_no varchar(20) NOT NULL PRIMARY KEY,
 finger_status int NULL,
 finger_register_date datetime NULL,
 photo_register_date datetime NULL,
 closing_date datetime NULL,
 createddate datetime NULL,
 createdby varchar(20) NULL,
 moddate datetime NULL,
 modby varchar(20) NULL
)
CREATE TABLE tbl_finger_dtl (
 member_no varchar(20) NOT NULL,
 fingername varchar(50) NULL,
 fingerindex int NOT NULL,
 fingertemplate nvarchar(max) NULL,
 createddate datetime NULL,
 createdby varchar(20) NULL
)
CREATE TABLE tbl_plan (
 kd_plan varchar(20) NOT NULL PRIMARY KEY,
 nm_plan varchar(100) NULL
)
CREATE TABLE tbl_paket_plan (
 kd_plan_dtl varchar(20) NOT NULL PRIMARY KEY,
 kd_plan varchar(20) NOT NULL,
 freetext1 varchar(500) NULL, freetext2 varchar(500) NULL, freetext3 varchar(500) NULL, freetext4 varchar(500) NULL,
 freetext5 varchar(500) NULL, freetext6 varchar(500) NULL, freetext7 varchar(500) NULL, freetext8 varchar(500) NULL,
 freetext9 varchar(500) NULL, freetext10 varchar(500) NULL
)
CREATE TABLE tbl_membership_plan_dtl (
 member_no varchar(20) NOT NULL,
 kd_plan_dtl varchar(20) NOT NULL,
 is_suspend bit NOT NULL DEFAULT 0
)
CREATE TABLE tbl_customer_plan (
 kd_cus varchar(20) NOT NULL,
 kd_plan varchar(20) NOT NULL
)
CREATE TABLE tbl_provider_coverage (
 provider_code varchar(20) NOT NULL,
 kd_plan varchar(20) NOT NULL
)
CREATE TABLE tbl_claim (
 claim_no varchar(20) NOT NULL PRIMARY KEY,
 no_kartu varchar(30) NULL,
 member_no varchar(20) NULL,
 kd_cus varchar(20) NULL,
 kd_paket varchar(20) NULL,
 kd_plan varchar(20) NULL,
 provider_code varchar(20) NULL,
 provider_name varchar(100) NULL,
 terminal_id varchar(50) NULL,
 indate datetime NULL,
 outdate datetime NULL,
 st_claim int NULL,
 type_claim char(1) NULL,
 createdby varchar(20) NULL,
 createddate datetime NULL,
 modby varchar(20) NULL,
 moddate datetime NULL
)
GO
-- registers an admission: a new claim of the member at the provider, st_claim 100
CREATE PROCEDURE SP01_MPREGISTRATION
 @provider_code varchar(20), @facility varchar(20), @rs varchar(100), @indate datetime, @outdate datetime,
 @kd_plan varchar(20), @keterangan varchar(500), @st_rujuk char(1), @no_rujukan varchar(50), @type_claim char(1),
 @is_cob int, @no_sep varchar(50), @no_kartu varchar(30), @terminal_id varchar(50), @provider_name varchar(100),
 @phone varchar(30), @fax varchar(30), @nm_area varchar(100), @address varchar(500), @tgl_rujuk_bpjs datetime,
 @first_payor varchar(50), @kls_kamar varchar(20), @kd_icd_bpjs varchar(20), @member_no varchar(20),
 @kd_cus varchar(20), @kd_paket varchar(20), @from_provider varchar(20), @inacbgs_code varchar(20),
 @inacbgs_amount decimal(18,2), @kd_item_divert varchar(20), @user_no varchar(20)
AS
BEGIN
 IF NOT EXISTS (SELECT 1 FROM tbl_membership WHERE member_no=@member_no)
 BEGIN
  SELECT 1 errornumber,'Peserta tidak ditemukan !' messagestring,'' claim_no
 END
 ELSE
 BEGIN
  DECLARE @claim_no varchar(20)
  SET @claim_no=(SELECT 'F'+CAST(COUNT(1)+1 AS varchar(10)) FROM tbl_claim)
  INSERT INTO tbl_claim
  (claim_no,no_kartu,member_no,kd_cus,kd_paket,kd_plan,provider_code,provider_name,terminal_id,indate,outdate,st_claim,type_claim,createdby,createddate)
  SELECT @claim_no,@no_kartu,@member_no,@kd_cus,@kd_paket,@kd_plan,@provider_code,@provider_name,@terminal_id,@indate,@outdate,100,@type_claim,@user_no,getdate()
  SELECT 0 errornumber,'Success' messagestring,@claim_no claim_no
 END
END
GO
-- whether the card (or the KTP number, as Eligible sends it with flag 0) has a plan, not suspended, that the provider covers
CREATE PROCEDURE SP20_CHECKELIGIBILITY
 @no_kartu varchar(30), @provider_code varchar(20)
AS
BEGIN
 IF EXISTS (SELECT 1 FROM tbl_membership a
  INNER JOIN tbl_membership_plan_dtl b ON a.member_no=b.member_no
  INNER JOIN tbl_paket_plan c ON b.kd_plan_dtl=c.kd_plan_dtl
  INNER JOIN tbl_provider_coverage d ON c.kd_plan=d.kd_plan
  WHERE (a.no_kartu=@no_kartu OR a.no_ktp=@no_kartu) AND b.is_suspend=0 AND d.provider_code=@provider_code)
 BEGIN
  SELECT 0 errornumber,'Eligible' messagestring
 END
 ELSE
 BEGIN
  SELECT 1 errornumber,'Peserta tidak eligible di provider ini' messagestring
 END
END
GO
-- the registration receipt of a claim at its provider
CREATE PROCEDURE SP20_STRUKPENDAFTARAN
 @claim_no varchar(20), @provider_code varchar(20)
AS
BEGIN
 SELECT 0 errornumber,'Success' messagestring,a.claim_no,a.indate,a.no_kartu,a.member_no,b.member_name,c.nm_plan,
 a.provider_code,a.provider_name
 FROM tbl_claim a INNER JOIN tbl_membership b ON a.member_no=b.member_no
 INNER JOIN tbl_plan c ON a.kd_plan=c.kd_plan
 WHERE a.claim_no=@claim_no AND a.provider_code=@provider_code
END
GO
