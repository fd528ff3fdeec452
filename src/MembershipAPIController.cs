/*
 * Exposes HTTP POST endpoints that read and update member records, fingerprint templates and
 * member photos, with each answer wrapped in a result object whose StatusPara carries errornumber
 * 0 on success and 999 on any refusal or exception. Most endpoints first confirm the caller's
 * user_no and auth_token against an active tbl_user row. Eligible instead requires that user to be
 * linked to an active provider. Photos live on an FTP store under a folder path built from the
 * member's customer code, holding code and membership creation date, and UploadPhoto, Eligible,
 * ClosingFingerPhoto and GetPhotoByMemberNo all derive that same path. Registration state is kept
 * in tbl_finger_dtl, with one row per finger index, and in tbl_finger_photo, with register dates
 * and a finger_status flag. InsertFingerDtl and UploadPhoto fill these tables, ClosingFingerPhoto
 * sets finger_status to 1 after checking that enough fingers and a photo exist, and Eligible,
 * IsComplete and GetMember read that flag back.
 */
using Dapper;
using Microsoft.Extensions.Configuration;
using SelveVik.Context;
using SelveVik.Models;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using SelveVik.MyAttribute;
using SelveVik.Classes;


namespace SelveVik.Controllers
{
    /// <summary>
    /// Cross-origin calls are accepted from any origin with any header and method, and the
    /// X-Custom-Header response header is exposed to browser scripts.
    /// </summary>
    [EnableCors(origins: "*", headers: "*", methods: "*", exposedHeaders: "X-Custom-Header")]
    [NorneroAuthorize]
    public class MembershipAPIController : ApiController
    {
        /// <summary>
        /// Database gateway used by every endpoint; being an instance field initializer, it is
        /// constructed again for each controller instance.
        /// </summary>
        private readonly IDapper _dbNornero = new DapperServices(_config);
        private static IConfiguration _config;

        /// <summary>
        /// Searches members by a caller-chosen column of tbl_membership and returns every matching
        /// row, limited to customers flagged is_tax_calculation=1.
        /// </summary>
        [HttpPost]
        [Route("api/Membership/GetMember")]
        [ResponseType(typeof(MembershipViewResult))]
        public async Task<MembershipViewResult> GetMember([FromBody] GetMemberPara mdl)
        {
            try
            {
                // The same parameter bag first carries the token check and is later extended with
                // @value, so the search query also receives @user_no and @auth_token.
                DynamicParameters _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                // Task.FromResult wraps a value that has already been computed, so the Dapper call
                // runs synchronously and the await completes at once; the same pattern recurs in
                // every endpoint below.
                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 
 END ", _dbparams, commandType: CommandType.Text));

                // A count of zero means no active user holds this user_no and token pair; the
                // endpoint refuses before touching member data.
                if (_isValid == 0)
                {
                    MembershipViewResult _err = new MembershipViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;

                }
                // para is spliced into the SQL as a column name after "a.", so it is accepted only
                // if it contains nothing but ASCII letters, digits and underscores; for example,
                // "no_ktp" produces WHERE a.no_ktp = @value, while "no ktp" or a null value are
                // refused here.
                if (mdl.para == null || !Regex.IsMatch(mdl.para, "^[A-Za-z0-9_]+$"))
                {
                    MembershipViewResult _err = new MembershipViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "Invalid Parameter!";
                    _err.Status = _errSatus;
                    return _err;
                }
                // A missing search value becomes an empty string, so the query matches rows whose
                // column equals '' rather than rows that are NULL.
                _dbparams.Add("@value", mdl.value ?? "");
                // The result maps sta_member 1 to 'PEGAWAI' and 2 to 'PASANGAN', and any other
                // value, NULL included, to 'ANAK'; sex 'M' maps to 'Laki-laki' and anything else
                // to 'Perempuan'. finger_status reads 'Complete' only when the joined
                // tbl_finger_photo row has finger_status=1; a missing row or any other value gives
                // 'Open'.
                List<MembershipList> _member = await Task.FromResult(_dbNornero.GetAll<MembershipList>(@" BEGIN 
 SELECT a.member_no,a.emp_no, a.no_kartu,a.no_ktp,a.email,a.phone no_telp,a.member_name,c.nm_cus,d.nm_Holding,
 case when a.sta_member=1 THEN 'PEGAWAI' ELSE 
 case when a.sta_member=2 THEN 'PASANGAN' ELSE 'ANAK' END END fam_status,
 a.birth_date,
 CASE WHEN a.sex='M' THEN 'Laki-laki' ELSE 'Perempuan' END sex, 
 CASE WHEN e.finger_status=1 THEN 'Complete' ELSE 'Open' END finger_status 
 FROM 
 tbl_membership a LEFT JOIN tbl_finger_photo b ON a.member_no=b.member_no
 inner join tbl_customer c ON a.kd_cus=c.kd_cus 
 inner join tbl_customer_holding d ON c.kd_holding=d.kd_Holding 
 LEFT JOIN tbl_finger_photo e ON a.member_no=e.member_no 
 WHERE a." + mdl.para + @" = @value and c.is_tax_calculation=1 END ", _dbparams, commandType: CommandType.Text));
                // A null list is reported with the same 999 "not authorized" status as a failed
                // token check.
                if (_member == null)
                {
                    MembershipViewResult _err = new MembershipViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;
                }
                // An empty list still counts as success, so callers must inspect Data to tell "no
                // match" from a hit.
                MembershipViewResult _result = new MembershipViewResult();
                StatusPara _Status = new StatusPara();
                _Status.errornumber = 0;
                _Status.messagestring = "Success";
                _result.Status = _Status;
                _result.Data = _member;
                return _result;


            }
            catch (Exception ex)
            {
                // The exception's own message text is returned to the caller, so database or
                // parsing errors surface verbatim in messagestring.
                MembershipViewResult _err = new MembershipViewResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = ex.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }

        /// <summary>
        /// Returns a single member by member_no, along with registration labels for fingerprint and
        /// photo and the admission text from CommonManager.TCAdmission.
        /// </summary>
        [HttpPost]
        [Route("api/Membership/GetMemberByMemberNo")]
        [ResponseType(typeof(MembershipByMemberNoViewResult))]
        public async Task<MembershipByMemberNoViewResult> GetMemberByMemberNo([FromBody] GetMemberByMemberNoPara mdl)
        {
            try
            {
                DynamicParameters _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 
 END ", _dbparams, commandType: CommandType.Text));

                if (_isValid == 0)
                {
                    MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;

                }
                // A null member_no is sent as an empty string, which matches no member unless one
                // has an empty key.
                _dbparams.Add("@member_no", mdl.member_no == null ? "" : mdl.member_no);
                // Get returns one MembershipList. The fingerprint and photo statuses here depend
                // only on whether the register dates are set ('Terdaftar' if set, 'Belum
                // Terdaftar' if NULL or if no tbl_finger_photo row exists), and unlike GetMember
                // they do not look at the closing flag finger_status.
                MembershipList _member = await Task.FromResult(_dbNornero.Get<MembershipList>(@" BEGIN 
 SELECT a.emp_no, a.no_kartu,a.no_ktp,a.email,a.phone no_telp,a.member_name,c.nm_cus,d.nm_Holding,
 case when b.finger_register_date is null THEN 'Belum Terdaftar' else 'Terdaftar' end finger_status, b.finger_register_date, 
 case when b.photo_register_date is null THEN 'Belum Terdaftar' else 'Terdaftar' end photo_status, 
 case when a.sta_member=1 THEN 'PEGAWAI' ELSE 
 case when a.sta_member=2 THEN 'PASANGAN' ELSE 'ANAK' END END fam_status, b.photo_register_date
 FROM 
 tbl_membership a LEFT JOIN tbl_finger_photo b ON a.member_no=b.member_no
 inner join tbl_customer c ON a.kd_cus=c.kd_cus 
 inner join tbl_customer_holding d ON c.kd_holding=d.kd_Holding 
  WHERE a.member_no=@member_no 
 END ", _dbparams, commandType: CommandType.Text));
                // A member that is not found is reported with the 999 "not authorized" message,
                // the same as a rejected token.
                if (_member == null)
                {
                    MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;
                }
                #region bisnis_Process
                // A failure while fetching the admission text is swallowed, leaving tc_admission
                // unset, and the lookup still returns success.
                try
                {
                    _member.tc_admission = CommonManager.TCAdmission();
                }
                catch { }
                #endregion

                MembershipByMemberNoViewResult _result = new MembershipByMemberNoViewResult();
                StatusPara _Status = new StatusPara();
                _Status.errornumber = 0;
                _Status.messagestring = "Success";
                _result.Status = _Status;
                _result.Data = _member;
                return _result;


            }
            catch (Exception ex)
            {
                MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = ex.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }

        /// <summary>
        /// Runs the checks a provider terminal needs before serving a member, in this order: the
        /// provider link, the eligibility procedure, member lookup, tax flag, closed biometric
        /// status, at least one stored finger, and a stored photo. On success it returns the member
        /// with photo, benefit plans and plan terms. The first check that fails ends the request
        /// with its own 999 message.
        /// </summary>
        [HttpPost]
        [Route("api/Membership/Eligible")]
        [ResponseType(typeof(MembershipByMemberNoViewResult))]
        public async Task<MembershipByMemberNoViewResult> Eligible([FromBody] GetMemberByNoKartuPara mdl)
        {
            try
            {
                DynamicParameters _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                // Authorizes by resolving the caller's provider code: the user must be active,
                // hold the token, be linked in tbl_provider_edc, and that provider must have st=1;
                // a user with no such link receives a null code.
                string _provider_code = await Task.FromResult(_dbNornero.Get<string>(@" BEGIN 
 SELECT c.provider_code FROM tbl_user a
 INNER JOIN tbl_provider_edc b ON a.user_No=b.user_no 
 INNER JOIN tbl_provider c ON b.provider_code=c.provider_code 
 WHERE a.user_no=@user_no AND a.auth_token=@auth_token AND a.isactive=1 AND c.st=1
 END ", _dbparams, commandType: CommandType.Text));

                // Both null and empty codes are treated as unauthorized, so a provider row with an
                // empty provider_code is refused as well.
                if (_provider_code == "" || _provider_code == null)
                {
                    MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;
                }

                #region Query_openEligibility
                // A fresh parameter bag is created here, which drops the token parameters before
                // the stored procedure call.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@no_kartu", mdl.no_kartu == null ? "" : mdl.no_kartu);
                _dbparams.Add("@provider_code", _provider_code == null ? "" : _provider_code);
                // The procedure always receives the card value as @no_kartu, even when flag asks
                // for the member to be looked up by no_ktp further down.
                ProcedureResult _eligibility = await Task.FromResult(_dbNornero.Get<ProcedureResult>(@"SP20_CHECKELIGIBILITY", _dbparams, commandType: CommandType.StoredProcedure));
                // A null result is reported with a fixed ineligibility message, and any positive
                // errornumber passes the procedure's own messagestring through to the caller.
                if (_eligibility == null || _eligibility.errornumber > 0)
                {
                    MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = _eligibility == null ? "Peserta tidak eligible !" : _eligibility.messagestring;
                    _err.Status = _errSatus;
                    return _err;
                }
                #endregion

                #region Query_GetMember
                // flag equal to 1 selects the match on no_kartu; any other flag value, 0 included,
                // matches the same input against no_ktp.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@param", mdl.no_kartu == null ? "" : mdl.no_kartu);
                // umur is DATEDIFF(year, ...), which counts calendar-year boundaries crossed, so a
                // member whose birthday falls later in the current year is reported one year older
                // than their completed age.
                MembershipList _member = await Task.FromResult(_dbNornero.Get<MembershipList>(@" BEGIN 
 SELECT a.kd_cus,a.emp_no,a.birth_date,datediff(year,a.birth_date,getdate()) umur,a.member_no, 
 CASE WHEN a.sex='M' THEN 'Laki-laki' ELSE 'Perempuan' END sex, a.no_kartu,a.no_ktp,a.email,a.phone no_telp,
 a.member_name,c.nm_cus,d.nm_Holding,
 case when b.finger_register_date is null THEN 'Belum Terdaftar' else 'Terdaftar' end finger_status, b.finger_register_date, 
 case when b.photo_register_date is null THEN 'Belum Terdaftar' else 'Terdaftar' end photo_status, 
 case when a.sta_member=1 THEN 'PEGAWAI' ELSE 
 case when a.sta_member=2 THEN 'PASANGAN' ELSE 'ANAK' END END fam_status, b.photo_register_date
 FROM 
 tbl_membership a LEFT JOIN tbl_finger_photo b ON a.member_no=b.member_no
 inner join tbl_customer c ON a.kd_cus=c.kd_cus 
 inner join tbl_customer_holding d ON c.kd_holding=d.kd_Holding 
  WHERE " + (mdl.flag == 1 ? "a.no_kartu" : "a.no_ktp") + @"=@param 
 END ", _dbparams, commandType: CommandType.Text));
                if (_member == null)
                {
                    MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "Peserta tidak ditemukan !";
                    _err.Status = _errSatus;
                    return _err;
                }
                #endregion

                #region Check_eligibleTax
                // The tax check is made on the member's own customer; a member of a customer
                // without is_tax_calculation=1 is refused with the text from
                // CommonManager.ErrEligibleTax.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@kd_cus", _member.kd_cus == null ? "" : _member.kd_cus);
                int _isTaxCalculation = await Task.FromResult(_dbNornero.Get<int>(@" SELECT count(1) FROM tbl_customer where kd_cus=@kd_cus AND is_tax_calculation=1 ", _dbparams, commandType: CommandType.Text));
                if (_isTaxCalculation == 0)
                {
                    MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = CommonManager.ErrEligibleTax();
                    _err.Status = _errSatus;
                    return _err;
                }
                #endregion

                #region  Condition_Finger_photo
                // Requires that the member's biometric registration has been closed, meaning a
                // tbl_finger_photo row with finger_status=1, which only ClosingFingerPhoto sets in
                // this controller; ISNULL counts a NULL flag as not closed.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", _member.member_no == null ? "" : _member.member_no);
                int _fingerStatus = await Task.FromResult(_dbNornero.Get<int>(@" SELECT COUNT(1) FROM tbl_finger_photo WHERE member_no=@member_no AND ISNULL(finger_status,0)=1", _dbparams, commandType: CommandType.Text));
                if (_fingerStatus == 0)
                {
                    MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "Status Biometric/Finger dan Photo Belum Complete!";
                    _err.Status = _errSatus;
                    return _err;
                }

                // Beyond the closed status, at least one template row must exist in tbl_finger_dtl
                // for the member.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", _member.member_no == null ? "" : _member.member_no);
                int _finger = await Task.FromResult(_dbNornero.Get<int>(@" SELECT COUNT(1) FROM tbl_finger_dtl WHERE member_no=@member_no ", _dbparams, commandType: CommandType.Text));
                if (_finger == 0)
                {
                    MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "Data Biometric/Finger Belum Terdaftar !";
                    _err.Status = _errSatus;
                    return _err;
                }
                #endregion

                #region QueryBenefit
                // Plans are returned only when they are not suspended for the member, are
                // contracted for the member's customer, and are covered by a provider linked to
                // the calling user. Each kd_plan comes back prefixed with "0|", so plan "P1" is
                // returned as "0|P1", and rows are ordered by plan code.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", _member.member_no);
                _dbparams.Add("@user_no", mdl.p_user_no);
                List<BenefitPesertaList> _benefit = await Task.FromResult(_dbNornero.GetAll<BenefitPesertaList>(@" SELECT '0|' + d.kd_plan as kd_plan, d.nm_plan as nm_plan,b.kd_plan_dtl 
 FROM tbl_membership a 
 inner join tbl_membership_plan_dtl b on a.member_no=b.member_no
 INNER JOIN tbl_paket_plan c on b.kd_plan_dtl = c.kd_plan_dtl
 INNER JOIN tbl_plan d on c.kd_plan=d.kd_plan
 INNER JOIN tbl_customer_plan e on a.kd_cus=e.kd_cus AND d.kd_plan=e.kd_plan
 INNER JOIN tbl_provider_coverage f on d.kd_plan=f.kd_plan
 INNER JOIN tbl_provider_edc g on f.provider_code=g.provider_code
 WHERE  a.member_no=@member_no AND b.is_suspend=0 
 and g.user_no=@user_no order by d.kd_plan asc", _dbparams, commandType: CommandType.Text));
                #endregion

                #region  QueryTC
                // Terms are collected per benefit row, in benefit order, into one flat list; no
                // benefits means an empty TC list, not an error.
                List<TCList> _TC = new List<TCList>();
                if (_benefit.Count > 0)
                {
                    foreach (BenefitPesertaList row in _benefit)
                    {
                        //searching plan TC
                        _dbparams = new DynamicParameters();
                        _dbparams.Add("@kd_plan_dtl", row.kd_plan_dtl);
                        // CROSS APPLY with a VALUES list turns the ten freetext columns of a plan
                        // detail into up to ten rows of (kd_plan, ket), and the outer filter drops
                        // NULL and empty texts; for example, freetext1 'A', freetext2 NULL and
                        // freetext3 '' give a single row with ket 'A'. The constant 'x' column is
                        // not selected.
                        List<TCList> _tempTC = await Task.FromResult(_dbNornero.GetAll<TCList>(@"BEGIN
                                       WITH CTE AS(
                                SELECT 
                                          p.kd_plan,
                                  v.FieldValue ket
                        FROM tbl_paket_plan p
                        CROSS APPLY
                                 (
                                               VALUES
                                          ('x', p.freetext1),
                         ('x', p.freetext2),
                         ('x', p.freetext3),
                         ('x', p.freetext4),
                         ('x', p.freetext5),
                         ('x', p.freetext6),
                         ('x', p.freetext7),
                         ('x', p.freetext8),
                         ('x', p.freetext9),
                         ('x', p.freetext10)
                 ) v (Dummy, FieldValue)
                     WHERE p.kd_plan_dtl=@kd_plan_dtl
            )
 SELECT * FROM CTE WHERE ISNULL(ket,'')<>''   END
                                          ", _dbparams, commandType: CommandType.Text));
                        if (_tempTC.Count > 0)
                        {
                            foreach (TCList rowTC in _tempTC)
                            {
                                _TC.Add(rowTC);
                            }
                        }
                    }
                }
                #endregion
                #region Query_GetPhoto
                // The query concatenates kd_cus, createddate in SQL Server style 110 (mm-dd-yyyy)
                // and kd_holding with '|'. If no member matches, or any piece is NULL under SQL
                // Server's default null concatenation, the result is null and the Split below
                // throws into the outer catch.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", _member.member_no);
                string _stringMember = await Task.FromResult(_dbNornero.Get<string>(@"SELECT a.kd_cus+'|'+convert(nvarchar,a.createddate,110)+'|'+b.kd_holding FROM tbl_membership a 
 INNER JOIN tbl_customer b on a.kd_cus=b.kd_cus where member_no=@member_no", _dbparams, commandType: CommandType.Text));
                FTPClass21 ftp = new FTPClass21();
                // Splitting the middle "mm-dd-yyyy" part on '-' gives [mm, dd, yyyy], so _tahun
                // takes index 2, _bulan index 0 and _tanggal index 1; for kd_cus K and holding H
                // the folder becomes LocalUser/nornero/H/K/yyyy/mm/dd, the layout UploadPhoto
                // creates.
                string _tahun = _stringMember.Split('|')[1].Split('-')[2];
                string _bulan = _stringMember.Split('|')[1].Split('-')[0];
                string _tanggal = _stringMember.Split('|')[1].Split('-')[1];
                string _kdcus = _stringMember.Split('|')[0];
                string _kdholding = _stringMember.Split('|')[2];

                // The file name is member_no plus ".jpeg", which must match the name UploadPhoto
                // wrote.
                byte[] file = ftp.DownloadFile(_member.member_no + ".jpeg", "LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun + "/" + _bulan + "/" + _tanggal);
                if (file != null)
                {
                    // The photo is downloaded a second time here, and it is this second download
                    // that is base64-encoded into _member.photo.
                    _member.photo = Convert.ToBase64String(ftp.DownloadFile(_member.member_no + ".jpeg", "LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun + "/" + _bulan + "/" + _tanggal));
                    #region query_update_Status
                    // Records the photo registration time only while it is still NULL, so the
                    // first successful eligibility check stamps it and later checks leave it
                    // unchanged.
                    _dbparams = new DynamicParameters();
                    _dbparams.Add("@member_no", _member.member_no);
                    _dbparams.Add("@user_no", mdl.p_user_no);

                    _dbNornero.Execute(@" BEGIN 
 UPDATE tbl_finger_photo SET photo_register_date=getdate(),moddate=getdate(),modby=@user_no WHERE member_no=@member_no AND 
 photo_register_date is NULL 
 END ", _dbparams, commandType: CommandType.Text);
                    #endregion
                }
                else
                {
                    // No photo on the FTP store ends the request even though every biometric check
                    // before it passed.
                    MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "Photo Belum Terdaftar !";
                    _err.Status = _errSatus;
                    return _err;
                }
                #endregion

                #region bisnis_Process
                // As in GetMemberByMemberNo, a failure here leaves tc_admission unset without
                // failing the request.
                try
                {
                    _member.tc_admission = CommonManager.TCAdmission();
                }
                catch { }
                #endregion

                MembershipByMemberNoViewResult _result = new MembershipByMemberNoViewResult();
                StatusPara _Status = new StatusPara();
                _Status.errornumber = 0;
                _Status.messagestring = "Success";
                _result.Status = _Status;
                _result.Data = _member;
                // Benefit and TC are filled only on this success path; every error result leaves
                // them unset.
                _result.Benefit = _benefit;
                _result.TC = _TC;
                return _result;


            }
            catch (Exception ex)
            {
                MembershipByMemberNoViewResult _err = new MembershipByMemberNoViewResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = ex.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }

        /// <summary>
        /// Stores or replaces one finger template for a member and marks the member's fingerprint
        /// registration time in tbl_finger_photo.
        /// </summary>
        [HttpPost]
        [Route("api/Membership/InsertFingerDtl")]
        [ResponseType(typeof(InsertFingerResultResult))]
        public async Task<InsertFingerResultResult> InsertFingerDtl([FromBody] InsertFingerPrintPara mdl)
        {
            try
            {
                DynamicParameters _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 
 END ", _dbparams, commandType: CommandType.Text));

                if (_isValid == 0)
                {
                    InsertFingerResultResult _err = new InsertFingerResultResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;

                }

                // Only member_no is defaulted to an empty string; the finger fields are passed
                // through as received, NULL included.
                _dbparams.Add("@member_no", mdl.member_no == null ? "" : mdl.member_no);
                _dbparams.Add("@fingername", mdl.fingername);
                _dbparams.Add("@fingerindex", mdl.fingerindex);
                _dbparams.Add("@fingertemplate", mdl.fingertemplate);
                _dbparams.Add("@user_no", mdl.p_user_no);


                // Upsert keyed on member_no plus fingerindex: a new index inserts a row, while an
                // existing index replaces only fingertemplate and leaves fingername and
                // createddate as they were. The tbl_finger_photo row is created if missing,
                // otherwise its finger_register_date is refreshed on every call; finger_status is
                // not changed, so a closed registration stays closed.
                _dbNornero.ExecuteQuery(@" BEGIN 
 DECLARE @jml int
 SET @jml=(SELECT COUNT(1) FROM tbl_finger_dtl WHERE member_no=@member_no AND fingerindex=@fingerindex)
 IF(ISNULL(@jml,0)=0)
 BEGIN
 INSERT INTO tbl_finger_dtl
 (member_no,fingername,fingerindex,fingertemplate,createddate,createdby)
 SELECT @member_no,@fingername,@fingerindex,@fingertemplate,getdate(),@user_no
 END
 ELSE
 BEGIN
   UPDATE tbl_finger_dtl
   SET fingertemplate=@fingertemplate
   WHERE member_no=@member_no AND fingerindex=@fingerindex
 END
  IF((SELECT COUNT(1) FROM tbl_finger_photo WHERE member_no=@member_no)=0)
BEGIN
INSERT INTO tbl_finger_photo
 (member_no,finger_register_date,modby,moddate,createddate,createdby)
 SELECT @member_no,getdate(),@user_no,getdate(),getdate(),@user_no
END
ELSE
BEGIN
   UPDATE tbl_finger_photo
   SET finger_register_date=getdate(),
  modby=@user_no,
  moddate=getdate()
   WHERE member_no=@member_no
END
 END ", _dbparams, commandType: CommandType.Text);

                // Success is reported whenever ExecuteQuery returns without throwing, whether or
                // not the member exists in tbl_membership.
                InsertFingerResultResult _result = new InsertFingerResultResult();
                StatusPara _Status = new StatusPara();
                _Status.errornumber = 0;
                _Status.messagestring = "Success";
                _result.Status = _Status;
                return _result;


            }
            catch (Exception ex)
            {
                InsertFingerResultResult _err = new InsertFingerResultResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = ex.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }

        /// <summary>
        /// Decodes a base64 photo, writes it to the member's dated FTP folder as member_no.jpeg,
        /// and records the photo registration time in tbl_finger_photo.
        /// </summary>
        [HttpPost]
        [Route("api/Membership/UploadPhoto")]
        [ResponseType(typeof(InsertFingerResultResult))]
        public async Task<InsertFingerResultResult> UploadPhoto([FromBody] UploadPhotoPara mdl)
        {
            try
            {
                DynamicParameters _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 
 END ", _dbparams, commandType: CommandType.Text));

                if (_isValid == 0)
                {
                    InsertFingerResultResult _err = new InsertFingerResultResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;
                }

                // Only null or empty input is refused here; malformed base64 is caught later, when
                // FromBase64String throws FormatException into the outer catch.
                if (mdl.file_base64 == null || mdl.file_base64 == "")
                {
                    InsertFingerResultResult _err = new InsertFingerResultResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "File Tidak ditemukan !";
                    _err.Status = _errSatus;
                    return _err;
                }

                // member_no is not defaulted here, so a null value finds no row, and the null
                // _stringMember makes the Split below throw.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", mdl.member_no);
                string _stringMember = await Task.FromResult(_dbNornero.Get<string>(@"SELECT a.kd_cus+'|'+convert(nvarchar,a.createddate,110)+'|'+b.kd_holding FROM tbl_membership a 
 INNER JOIN tbl_customer b on a.kd_cus=b.kd_cus where member_no=@member_no", _dbparams, commandType: CommandType.Text));
                FTPClass21 ftp = new FTPClass21();
                // The image bytes are decoded before any folder is created, so bad base64 leaves
                // the FTP store untouched.
                byte[] file = Convert.FromBase64String(mdl.file_base64);
                // Same mm-dd-yyyy split as in Eligible; both must stay in step for
                // GetPhotoByMemberNo and ClosingFingerPhoto to find the file.
                string _tahun = _stringMember.Split('|')[1].Split('-')[2];
                string _bulan = _stringMember.Split('|')[1].Split('-')[0];
                string _tanggal = _stringMember.Split('|')[1].Split('-')[1];
                string _kdcus = _stringMember.Split('|')[0];
                string _kdholding = _stringMember.Split('|')[2];

                // Folders are checked and created from the top level down, holding, customer, then
                // the three date parts, so each parent exists before its child is made.
                if (!ftp.DoesFtpDirectoryExist("LocalUser/nornero/" + _kdholding))
                {
                    ftp.CreateFolder("LocalUser/nornero/" + _kdholding);
                }
                if (!ftp.DoesFtpDirectoryExist("LocalUser/nornero/" + _kdholding + "/" + _kdcus))
                {
                    ftp.CreateFolder("LocalUser/nornero/" + _kdholding + "/" + _kdcus);
                }
                if (!ftp.DoesFtpDirectoryExist("LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun))
                {
                    ftp.CreateFolder("LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun);
                }
                if (!ftp.DoesFtpDirectoryExist("LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun + "/" + _bulan))
                {
                    ftp.CreateFolder("LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun + "/" + _bulan);
                }
                if (!ftp.DoesFtpDirectoryExist("LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun + "/" + _bulan + "/" + _tanggal))
                {
                    ftp.CreateFolder("LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun + "/" + _bulan + "/" + _tanggal);
                }
                // An existing member_no.jpeg in the same folder is written again under the same
                // name.
                bool _upload = ftp.UploadFileMemoryStream("LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun + "/" + _bulan + "/" + _tanggal, file, mdl.member_no + ".jpeg");

                // A failed upload returns before any database change, so the photo register date
                // is never set for a file that was not stored.
                if (!_upload)
                {
                    InsertFingerResultResult _err = new InsertFingerResultResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "Upload Failed";
                    _err.Status = _errSatus;
                    return _err;
                }

                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", mdl.member_no);
                // The insert/update choice depends on whether the member already has a
                // tbl_finger_photo row, for example one created by InsertFingerDtl.
                int _isFound = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT COUNT(1) FROM tbl_finger_photo WHERE  member_no=@member_no 
 END ", _dbparams, commandType: CommandType.Text));

                if (_isFound == 0)
                {
                    _dbparams = new DynamicParameters();
                    _dbparams.Add("@member_no", mdl.member_no);
                    _dbparams.Add("@user_no", mdl.p_user_no);
                    // The new row carries photo_register_date but no finger_register_date; the
                    // UPDATE that follows sets photo_register_date to getdate() again.
                    _dbNornero.ExecuteQuery(@" BEGIN 
 INSERT INTO tbl_finger_photo
 (member_no,photo_register_date,modby,moddate,createddate,createdby)
 SELECT @member_no,getdate(),@user_no,getdate(),getdate(),@user_no
 UPDATE tbl_finger_photo SET photo_register_date=getdate() WHERE member_no=@member_no
 END ", _dbparams, commandType: CommandType.Text);
                }
                else
                {
                    // Re-uploading refreshes photo_register_date, moddate and modby each time,
                    // unlike Eligible, which stamps the date only once.
                    _dbparams = new DynamicParameters();
                    _dbparams.Add("@member_no", mdl.member_no);
                    _dbparams.Add("@user_no", mdl.p_user_no);
                    _dbNornero.ExecuteQuery(@" BEGIN 
 UPDATE tbl_finger_photo SET photo_register_date=getdate(),moddate=getdate(),modby=@user_no WHERE member_no=@member_no 
 END ", _dbparams, commandType: CommandType.Text);
                }

                // This endpoint reports success as "Sukses" while most others use "Success";
                // errornumber 0 is the value shared by all of them.
                InsertFingerResultResult _result = new InsertFingerResultResult();
                StatusPara _status = new StatusPara();
                _status.errornumber = 0;
                _status.messagestring = "Sukses";
                _result.Status = _status;
                return _result;
            }

            catch (Exception e)
            {
                InsertFingerResultResult _err = new InsertFingerResultResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = e.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }

        /// <summary>
        /// Closes a member's biometric registration once enough finger templates and a stored photo
        /// exist, by setting finger_status=1 and closing_date on the tbl_finger_photo row.
        /// </summary>
        [HttpPost]
        [Route("api/Membership/ClosingFingerPhoto")]
        [ResponseType(typeof(InsertFingerResultResult))]
        public async Task<InsertFingerResultResult> ClosingFingerPhoto([FromBody] ClosingFingerPhotoPara mdl)
        {
            try
            {
                DynamicParameters _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 
 END ", _dbparams, commandType: CommandType.Text));

                if (_isValid == 0)
                {
                    InsertFingerResultResult _err = new InsertFingerResultResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;
                }

                // Null member_no becomes an empty string for the count, but the path lookup and
                // the update below pass member_no differently.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", mdl.member_no ?? "");
                // The minimum finger count comes from CommonManager.MinFingerRegister, while the
                // error message below is fixed text and does not follow that value.
                _dbparams.Add("@min_finger", CommonManager.MinFingerRegister());
                // Returns 1 when the member has at least @min_finger rows in tbl_finger_dtl,
                // otherwise 0; with three stored fingers and a minimum of 4, the HAVING clause
                // removes the group, EXISTS is false, and the query gives 0.
                int _fingerDtlCount = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 IF EXISTS (SELECT member_no,count(1) jml 
 FROM tbl_finger_dtl WHERE member_no= @member_no 
 GROUP BY member_no having count(1)>=@min_finger) 
  BEGIN 
   SELECT 1
  END 
  ELSE 
  BEGIN 
   SELECT 0
  END
 END ", _dbparams, commandType: CommandType.Text));

                // Zero covers both a member with no templates and one below the minimum.
                if (_fingerDtlCount == 0)
                {
                    InsertFingerResultResult _err = new InsertFingerResultResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "Biometric/Finger belum terdaftar atau belum minimal 4 Jari, Silahkan lakukan registrasi!";
                    _err.Status = _errSatus;
                    return _err;
                }

                // Same kd_cus|date|holding string as in UploadPhoto; a null result makes the Split
                // below throw into the catch.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", mdl.member_no);
                string _stringMember = await Task.FromResult(_dbNornero.Get<string>(@"SELECT a.kd_cus+'|'+convert(nvarchar,a.createddate,110)+'|'+b.kd_holding FROM tbl_membership a 
 INNER JOIN tbl_customer b on a.kd_cus=b.kd_cus where member_no=@member_no", _dbparams, commandType: CommandType.Text));

                #region Upload_photo
                FTPClass21 ftp = new FTPClass21();

                string _tahun = _stringMember.Split('|')[1].Split('-')[2];
                string _bulan = _stringMember.Split('|')[1].Split('-')[0];
                string _tanggal = _stringMember.Split('|')[1].Split('-')[1];
                string _kdcus = _stringMember.Split('|')[0];
                string _kdholding = _stringMember.Split('|')[2];

                // Only the existence of member_no.jpeg in the dated folder is checked, not its
                // content.
                bool _upload = ftp.CheckFileIsFound(mdl.member_no + ".jpeg", "LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun + "/" + _bulan + "/" + _tanggal);

                if (!_upload)
                {
                    InsertFingerResultResult _err = new InsertFingerResultResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "Photo tidak ditemukan!";
                    _err.Status = _errSatus;
                    return _err;
                }
                #endregion

                // The update runs only after both checks pass; if the member has no
                // tbl_finger_photo row, it changes nothing and success is still returned.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", mdl.member_no ?? "");
                _dbparams.Add("@user_no", mdl.p_user_no);

                // finger_status=1 is the flag that Eligible requires, that IsComplete counts and
                // that GetMember shows as 'Complete'; closing again only moves closing_date and
                // moddate forward.
                _dbNornero.ExecuteQuery(@" BEGIN 
  UPDATE tbl_finger_photo
   SET finger_status=1,
   closing_date=getdate(),
  modby=@user_no,
  moddate=getdate()
   WHERE member_no=@member_no
 END ", _dbparams, commandType: CommandType.Text);

                InsertFingerResultResult _result = new InsertFingerResultResult();
                StatusPara _Status = new StatusPara();
                _Status.errornumber = 0;
                _Status.messagestring = "Success";
                _result.Status = _Status;
                return _result;


            }
            catch (Exception ex)
            {
                InsertFingerResultResult _err = new InsertFingerResultResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = ex.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }

        /// <summary>
        /// Overwrites a member's email, phone and no_ktp together in tbl_membership.
        /// </summary>
        [HttpPost]
        [Route("api/Membership/UpdatePhoneEmail")]
        [ResponseType(typeof(InsertFingerResultResult))]
        public async Task<InsertFingerResultResult> UpdatePhoneEmail([FromBody] UpdatePhoneEmailPara mdl)
        {
            try
            {
                DynamicParameters _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 
 END ", _dbparams, commandType: CommandType.Text));

                if (_isValid == 0)
                {
                    InsertFingerResultResult _err = new InsertFingerResultResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;

                }

                // Fields missing from the request are written as empty strings, so a caller that
                // sends only a new phone clears the stored email and no_ktp.
                _dbparams.Add("@email", mdl.email == null ? "" : mdl.email);
                _dbparams.Add("@phone", mdl.phone == null ? "" : mdl.phone);
                _dbparams.Add("@no_ktp", mdl.no_ktp == null ? "" : mdl.no_ktp);
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@member_no", mdl.member_no == null ? "" : mdl.member_no);

                // An unknown member_no updates no rows and the endpoint still reports success.
                _dbNornero.ExecuteQuery(@" BEGIN 
  UPDATE tbl_membership
   SET email=@email,
   no_ktp=@no_ktp,
   phone=@phone,
  modby=@user_no,
  moddate=getdate()
   WHERE member_no=@member_no
END ", _dbparams, commandType: CommandType.Text);

                // The response carries only the status; callers must re-read the member to see the
                // stored values.
                InsertFingerResultResult _result = new InsertFingerResultResult();
                StatusPara _Status = new StatusPara();
                _Status.errornumber = 0;
                _Status.messagestring = "Success";
                _result.Status = _Status;
                return _result;


            }
            catch (Exception ex)
            {
                InsertFingerResultResult _err = new InsertFingerResultResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = ex.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }

        /// <summary>
        /// Lists every stored finger template row for one member.
        /// </summary>
        [HttpPost]
        [Route("api/Membership/GetFingerDtlByMemberNo")]
        [ResponseType(typeof(FingerDtlViewResult))]
        public async Task<FingerDtlViewResult> GetFingerDtlByMemberNo([FromBody] FingerDtlPara mdl)
        {
            try
            {
                DynamicParameters _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 
 END ", _dbparams, commandType: CommandType.Text));

                if (_isValid == 0)
                {
                    FingerDtlViewResult _err = new FingerDtlViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;

                }
                // The bag still holds @user_no and @auth_token from the token check, and
                // @member_no is added to it.
                _dbparams.Add("@member_no", mdl.member_no == null ? "" : mdl.member_no);
                // The extra column aliased moddate carries the value of createddate for each row.
                List<FingerDtlList> _member = await Task.FromResult(_dbNornero.GetAll<FingerDtlList>(@" BEGIN 
 SELECT *,createddate moddate FROM tbl_finger_dtl 
  WHERE member_no= @member_no 
 END ", _dbparams, commandType: CommandType.Text));
                // A member with no templates gives an empty list with success status; the "not
                // authorized" branch is reached only if GetAll returns null.
                if (_member == null)
                {
                    FingerDtlViewResult _err = new FingerDtlViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;
                }
                FingerDtlViewResult _result = new FingerDtlViewResult();
                StatusPara _Status = new StatusPara();
                _Status.errornumber = 0;
                _Status.messagestring = "Success";
                _result.Status = _Status;
                _result.Data = _member;
                return _result;


            }
            catch (Exception ex)
            {
                FingerDtlViewResult _err = new FingerDtlViewResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = ex.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }

        /// <summary>
        /// Returns a member's stored photo as base64, read from the same dated FTP folder that
        /// UploadPhoto writes.
        /// </summary>
        [HttpPost]
        [Route("api/Membership/GetPhotoByMemberNo")]
        [ResponseType(typeof(PhotoViewResult))]
        public async Task<PhotoViewResult> GetPhotoByMemberNo([FromBody] FingerDtlPara mdl)
        {
            try
            {
                DynamicParameters _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 
 END ", _dbparams, commandType: CommandType.Text));

                if (_isValid == 0)
                {
                    PhotoViewResult _err = new PhotoViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;
                }
                // member_no is passed as received; null or unknown values give a null string, and
                // the Split below throws into the catch.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", mdl.member_no);
                string _stringMember = await Task.FromResult(_dbNornero.Get<string>(@"SELECT a.kd_cus+'|'+convert(nvarchar,a.createddate,110)+'|'+b.kd_holding FROM tbl_membership a 
 INNER JOIN tbl_customer b on a.kd_cus=b.kd_cus where member_no=@member_no", _dbparams, commandType: CommandType.Text));
                FTPClass21 ftp = new FTPClass21();
                string _tahun = _stringMember.Split('|')[1].Split('-')[2];
                string _bulan = _stringMember.Split('|')[1].Split('-')[0];
                string _tanggal = _stringMember.Split('|')[1].Split('-')[1];
                string _kdcus = _stringMember.Split('|')[0];
                string _kdholding = _stringMember.Split('|')[2];
                // If DownloadFile returns null, Convert.ToBase64String throws
                // ArgumentNullException, which the catch turns into a 999 status with that
                // exception's message.
                byte[] file = ftp.DownloadFile(mdl.member_no + ".jpeg", "LocalUser/nornero/" + _kdholding + "/" + _kdcus + "/" + _tahun + "/" + _bulan + "/" + _tanggal);
                PhotoViewResult _result = new PhotoViewResult();
                StatusPara _status = new StatusPara();
                _status.errornumber = 0;
                _status.messagestring = "Sukses";
                _result.Status = _status;
                // The whole file is encoded in memory; base64 output is about four thirds the size
                // of the image.
                _result.file_base64 = Convert.ToBase64String(file);
                return _result;

            }
            catch (Exception e)
            {
                PhotoViewResult _err = new PhotoViewResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = e.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }
        /// <summary>
        /// Reports whether a member's biometric registration has been closed by ClosingFingerPhoto.
        /// </summary>
        [HttpPost]
        [Route("api/Membership/IsComplete")]
        [ResponseType(typeof(IsClosingViewResult))]
        public async Task<IsClosingViewResult> IsComplete([FromBody] IsClosingPara mdl)
        {
            try
            {
                DynamicParameters _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 
 END ", _dbparams, commandType: CommandType.Text));

                if (_isValid == 0)
                {
                    IsClosingViewResult _err = new IsClosingViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;

                }
                _dbparams = new DynamicParameters();
                // A fresh bag drops the token parameters; null member_no becomes an empty string
                // and simply counts zero.
                _dbparams.Add("@member_no", mdl.member_no ?? "");
                // The count of tbl_finger_photo rows with finger_status=1 is returned as is, so
                // callers treat 0 as open and any positive value as closed.
                int _finger_status = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN 
 SELECT count(1) 
 FROM tbl_finger_photo 
  WHERE member_no= @member_no and finger_status=1
 END ", _dbparams, commandType: CommandType.Text));

                IsClosingViewResult _result = new IsClosingViewResult();
                StatusPara _Status = new StatusPara();
                _Status.errornumber = 0;
                _Status.messagestring = "Success";
                _result.Status = _Status;
                // An unknown member is not an error here: it yields finger_status 0 with success
                // status.
                _result.finger_status = _finger_status;
                return _result;


            }
            catch (Exception ex)
            {
                IsClosingViewResult _err = new IsClosingViewResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = ex.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }
    }
}
