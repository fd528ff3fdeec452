/*
 * Exposes four POST endpoints for provider-side claim work: registering an admission, fetching a
 * registration slip, listing a day's claims and voiding a claim. Each endpoint first checks the
 * caller's user number and auth token against tbl_user, then runs its query or stored procedure
 * through the _dbNornero Dapper wrapper. Failures are not raised as HTTP errors. Failed token
 * checks, missing data and caught exceptions all come back as ordinary responses carrying
 * errornumber 999 and a message, while success carries 0. The database calls run synchronously
 * inside Task.FromResult, so each await finishes at once, after the query has already completed.
 */
using Dapper;
using SelveVik.Context;
using SelveVik.Models;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace SelveVik.Controllers
{
    /// <summary>
    /// Allows any origin, header and method, and exposes X-Custom-Header to browser callers.
    /// </summary>
    [EnableCorsAttribute("*","*", "*","X-Custom-Header")]
    [MyAttribute.NorneroAuthorize]
    public class ClaimAPIController : ApiController
    {
        static IConfiguration _config;
        /// <summary>
        /// The field initializer runs once per controller instance, so each request's controller
        /// builds its own DapperServices from the static _config.
        /// </summary>
        private readonly IDapper _dbNornero = new DapperServices(_config);

        [ResponseType(typeof(AdmissionViewResult))]
        [HttpPost]
        [Route("api/Claim/Admission")]
        public async Task<AdmissionViewResult> Admission([FromBody]AdmissionPara mdl)
        {
            // Admission runs its steps in a fixed order: token check, database time, member
            // lookup, registration procedure, then result mapping. An early return stops the steps
            // that follow it.
            try
            {
                var _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                // Unlike the other endpoints, this check joins through tbl_provider_edc and
                // tbl_provider. An active user with a matching token passes only when linked to at
                // least one provider with st=1; otherwise COUNT(1) gives 0.
                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN " +
                @" SELECT COUNT(1) FROM tbl_user a " +
                @" INNER JOIN tbl_provider_edc b ON a.user_No=b.user_no " +
                @" INNER JOIN tbl_provider c ON b.provider_code=c.provider_code " +
                @" WHERE a.user_no=@user_no AND a.auth_token=@auth_token AND a.isactive=1 AND c.st=1 END ", _dbparams, CommandType.Text));
                if (_isValid == 0)
                {
                    AdmissionViewResult _err = new AdmissionViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;
                }

                // Takes the time from the database server rather than the web server, so the
                // indate and outdate sent below agree with the database's own clock.
                DateTime _currentDate = await Task.FromResult(_dbNornero.Get<DateTime>(@" BEGIN " +
                @" SELECT getdate()  END ", _dbparams, CommandType.Text));

                // Starts a fresh parameter set so the token parameters are not carried into the
                // member query.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@member_no", mdl.member_no);
                // The member row supplies the card number, package and customer codes used in the
                // registration. The result is null when member_no matches no row, which the next
                // check reports.
                MemberInfoClaimPara _member = await Task.FromResult(_dbNornero.Get<MemberInfoClaimPara>(@" BEGIN " +
                @" SELECT no_kartu,kd_paket,kd_cus,phone FROM tbl_membership WHERE member_no=@member_no END ", _dbparams, CommandType.Text));
                if (_member == null)
                {
                    AdmissionViewResult _err = new AdmissionViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "Peserta tidak ditemukan !";
                    _err.Status = _errSatus;
                    return _err;
                }

                // Most arguments are fixed defaults: facility PROVIDER, no referral, no COB, and
                // an admission that opens and closes at the same database timestamp. Null text
                // fields from the request become "-" or "" before they reach the procedure.
                _dbparams = new DynamicParameters();
                _dbparams.Add("@provider_code", mdl.provider_code);
                _dbparams.Add("@facility", "PROVIDER");
                _dbparams.Add("@rs", mdl.provider_name);
                _dbparams.Add("@indate", _currentDate);
                _dbparams.Add("@outdate", _currentDate);
                _dbparams.Add("@kd_plan", mdl.kd_plan);
                _dbparams.Add("@keterangan", "");
                _dbparams.Add("@st_rujuk", "N");
                _dbparams.Add("@no_rujukan", "");
                // Claims registered here get type_claim F, which is the only type the Void
                // endpoint will update.
                _dbparams.Add("@type_claim", "F");
                _dbparams.Add("@is_cob", 0);
                _dbparams.Add("@no_sep", "");
                _dbparams.Add("@no_kartu", _member.no_kartu);
                _dbparams.Add("@terminal_id", mdl.terminal_id);
                _dbparams.Add("@provider_name", mdl.provider_name);
                _dbparams.Add("@phone", mdl.phone==null?"-":mdl.phone);
                _dbparams.Add("@fax", mdl.fax == null ? "-" : mdl.fax);
                _dbparams.Add("@nm_area", mdl.nm_area == null ? "-" : mdl.nm_area);
                _dbparams.Add("@address", mdl.address == null ? "-" : mdl.address);
                _dbparams.Add("@tgl_rujuk_bpjs", "2000-01-01");
                _dbparams.Add("@first_payor", "");
                _dbparams.Add("@kls_kamar", "");
                _dbparams.Add("@kd_icd_bpjs", "");
                _dbparams.Add("@member_no", mdl.member_no == null ? "" : mdl.member_no);
                _dbparams.Add("@kd_cus", _member.kd_cus==null?"":_member.kd_cus);
                _dbparams.Add("@kd_paket", _member.kd_paket == null ? "" : _member.kd_paket);
                _dbparams.Add("@from_provider", "");
                _dbparams.Add("@inacbgs_code", "");
                _dbparams.Add("@inacbgs_amount", 0);
                _dbparams.Add("@kd_item_divert", "");
                _dbparams.Add("@user_no", mdl.p_user_no);

                // The procedure's single row carries the registration details together with its
                // own errornumber and messagestring.
                RegistrasiStrukPara _Data = await Task.FromResult(_dbNornero.Get<RegistrasiStrukPara>("SP01_MPREGISTRATION  ", _dbparams, CommandType.StoredProcedure));

                // A null procedure result is reported with the same message as a failed token
                // check.
                if (_Data==null)
                {
                    AdmissionViewResult _err = new AdmissionViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;
                }

                // Any positive error from the procedure is normalized to 999, but the procedure's
                // message text is passed through unchanged.
                if (_Data.errornumber > 0)
                {
                    AdmissionViewResult _err = new AdmissionViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = _Data.messagestring;
                    _err.Status = _errSatus;
                    return _err;
                }

                AdmissionViewResult _result = new AdmissionViewResult();
                StatusPara _Status = new StatusPara();
                _Status.errornumber = 0;
                _Status.messagestring = "Success";
                _result.Status = _Status;
                _result.Data = _Data;
                return _result;
            }
            catch (Exception ex)
            {
                AdmissionViewResult _err = new AdmissionViewResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = ex.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }

        [HttpPost]
        [Route("api/Claim/StrukPendaftaran")]
        public async Task<IQueryable<StrukPendaftaranResult>> StrukPendaftaran([FromBody]StrukPendaftaranPara mdl)
        {
            try
            {
                
                // This token check looks at tbl_user alone, without the provider join that
                // Admission requires.
                var _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN " +
                @" SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 " +
                @" END ", _dbparams, CommandType.Text));

                // The return type is a sequence, not a Status wrapper, so errors come back as a
                // one-element list whose item carries errornumber 999. A failed token check here
                // reads "Data Not Found".
                if (_isValid == 0)
                {
                    List<StrukPendaftaranResult> _err = new List<StrukPendaftaranResult>();
                    _err.Add(new StrukPendaftaranResult { errornumber = 999, messagestring = "Data Not Found" });
                    return _err.AsQueryable();
                }

                _dbparams = new DynamicParameters();
                // Null claim or provider codes are sent as empty strings instead of database
                // nulls.
                _dbparams.Add("@claim_no", mdl.claim_no==null?"":mdl.claim_no);
                _dbparams.Add("@provider_code", mdl.provider_code==null?"": mdl.provider_code);


                // Rows come back as the procedure returned them. AsQueryable wraps the in-memory
                // list, so any later query operators run in memory, not in the database.
                List<StrukPendaftaranResult> _result = await Task.FromResult(_dbNornero.GetAll<StrukPendaftaranResult>("SP20_STRUKPENDAFTARAN", _dbparams, CommandType.StoredProcedure));
                return _result.AsQueryable();

            }
            catch (Exception ex)
            {
                List<StrukPendaftaranResult> _err = new List<StrukPendaftaranResult>();
                _err.Add(new StrukPendaftaranResult { errornumber = 999, messagestring = ex.Message });
                return _err.AsQueryable();
            }
        }

        [ResponseType(typeof(ClaimHistoryViewResult))]
        [HttpPost]
        [Route("api/Claim/ClaimHistory")]
        public async Task<ClaimHistoryViewResult> ClaimHistory([FromBody]ClaimHistoryPara mdl)
        {
            try
            {
                var _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN " +
                @" SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 " +
                @" END ", _dbparams, CommandType.Text));

                if (_isValid == 0)
                {
                    ClaimHistoryViewResult _err = new ClaimHistoryViewResult();
                    StatusPara _errSatus = new StatusPara();
                    _errSatus.errornumber = 999;
                    _errSatus.messagestring = "You Are Not Authorize!";
                    _err.Status = _errSatus;
                    return _err;
                }

                // The searched column comes from the request as nm. It is wrapped in brackets, and
                // any ] inside it is doubled so the whole value is read as one bracketed
                // identifier. For example, no_kartu gives [no_kartu] and a]b gives [a]]b]; null
                // gives [].
                string _column = "[" + (mdl.nm ?? "").Replace("]", "]]") + "]";

                _dbparams = new DynamicParameters();
                // Builds a contains-match: p_char "123" gives "%123%", and a null p_char gives
                // "%", which matches any non-null value in the chosen column.
                _dbparams.Add("@value", mdl.p_char==null?"%": "%" + mdl.p_char + "%");
                _dbparams.Add("@provider_code", mdl.provider_code == null ? "" : mdl.provider_code);
                // The .Date call drops the time of day, and the query compares it with
                // CAST(a.indate as Date), so every claim entered on that calendar day matches.
                _dbparams.Add("@indate", mdl.indate.Date);
                // Returns at most 50 rows. Only claims for the given provider with st_claim 100 or
                // 200 are included, and each needs matching customer, holding and plan rows
                // because of the inner joins.
                List<ClaimHistoryList> _claim = await Task.FromResult(_dbNornero.GetAll<ClaimHistoryList>(@" BEGIN " +
                    @" SELECT TOP 50 a.claim_no,a.no_kartu,a.indate,e.nm_plan,a.st_claim,d.nm_holding,b.member_name " +
                    @" FROM tbl_claim a INNER JOIN tbl_membership b ON a.member_no=b.member_no " +
                    @" INNER JOIN tbl_customer c ON a.kd_cus=c.kd_cus " +
                    @" INNER JOIN tbl_customer_holding d ON c.kd_holding=d.kd_holding " +
                    @" INNER JOIN tbl_plan e ON a.kd_plan=e.kd_plan " +
                    @" WHERE CAST(a.indate as Date)=@indate "  +
                    @" AND a.provider_code=@provider_code AND a."+_column+ " LIKE @value " +
                    @" AND st_claim IN (100,200) END ", _dbparams, CommandType.Text));
                 
                // Success is reported even when the list is empty.
                ClaimHistoryViewResult _result = new ClaimHistoryViewResult();
                StatusPara _Status = new StatusPara();
                _Status.errornumber = 0;
                _Status.messagestring = "Success";
                _result.Status = _Status;
                _result.Data = _claim;
                return _result;
            }
            catch (Exception ex)
            {
                ClaimHistoryViewResult _err = new ClaimHistoryViewResult();
                StatusPara _errSatus = new StatusPara();
                _errSatus.errornumber = 999;
                _errSatus.messagestring = ex.Message;
                _err.Status = _errSatus;
                return _err;
            }
        }

        [ResponseType(typeof(ProcedureResult))]
        [HttpPost]
        [Route("api/Claim/Void")]
        public async Task<ProcedureResult> Void([FromBody]VoidPara mdl)
        {
            try
            {
                // Uses the same tbl_user-only token check as the other non-Admission endpoints.
                var _dbparams = new DynamicParameters();
                _dbparams.Add("@user_no", mdl.p_user_no);
                _dbparams.Add("@auth_token", mdl.p_token);

                int _isValid = await Task.FromResult(_dbNornero.Get<int>(@" BEGIN " +
                @" SELECT COUNT(1) FROM tbl_user WHERE user_no=@user_no AND auth_token=@auth_token AND isactive=1 " +
                @" END ", _dbparams, CommandType.Text));

                if (_isValid == 0)
                {
                    ProcedureResult _err = new ProcedureResult();
                    _err.errornumber = 999;
                    _err.messagestring = "You Are Not Authorize!";
                    return _err;
                }

                _dbparams = new DynamicParameters();
                _dbparams.Add("@claim_no", mdl.claim_no == null ? "" : mdl.claim_no);
                _dbparams.Add("@provider_code", mdl.provider_code == null ? "" : mdl.provider_code);
                _dbparams.Add("@user_no", mdl.p_user_no);
                // Moves a claim from status 100 to 301 and stamps modby and moddate, but only if
                // it belongs to the given provider and has type_claim F. @@ROWCOUNT is read
                // directly after the UPDATE. A wrong number, another provider's claim, a claim
                // already at 301 or one at status 200 all update zero rows and return 999 "Data
                // Not Found".
                ProcedureResult _result = await Task.FromResult(_dbNornero.Get<ProcedureResult>(@" BEGIN " +
                    @"  UPDATE tbl_claim SET st_claim=301,modby=@user_no,moddate=getdate() " +
                    "   WHERE claim_no=@claim_no and st_claim=100 AND provider_code=@provider_code and type_claim='F' "+
                    " IF @@ROWCOUNT=0 SELECT 999 errornumber,'Data Not Found' messagestring ELSE " +
                    " SELECT 0 errornumber,'Success' messagestring " +
                    @" END ", _dbparams, CommandType.Text));

                // The SELECT row produced by the batch is returned directly as the endpoint's
                // result.
                return _result;

            }
            catch (Exception ex)
            {
                // Exceptions share the 999 code used for authorization and not-found results; only
                // the message tells them apart.
                ProcedureResult _err = new ProcedureResult();
                _err.errornumber = 999;
                _err.messagestring = ex.Message;
                return _err;
            }
        }


    }
}
