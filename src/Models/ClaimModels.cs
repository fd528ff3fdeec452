/*
 * Request and response shapes of the claim jobs, bound from and written to JSON by Web API. Each
 * request carries p_user_no and p_token, which the tests expect to be checked on every call, and
 * results wrap a StatusPara with the data. The lowercase snake names line up with the JSON fields
 * and with result columns that Dapper maps by name.
 */
using System;
using System.Collections.Generic;

namespace SelveVik.Models
{
    /// <summary>
    /// The tests treat errornumber 0 as success; 999 comes back for a rejected token, among other
    /// cases.
    /// </summary>
    public class StatusPara
    {
        public int errornumber { get; set; }
        public string messagestring { get; set; }
    }

    /// <summary>
    /// Same fields as StatusPara, but returned on its own, unwrapped, by Claim/Void in the tests.
    /// </summary>
    public class ProcedureResult
    {
        public int errornumber { get; set; }
        public string messagestring { get; set; }
    }

    public class AdmissionPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string member_no { get; set; }
        public string provider_code { get; set; }
        public string provider_name { get; set; }
        public string kd_plan { get; set; }
        public string terminal_id { get; set; }
        public string phone { get; set; }
        public string fax { get; set; }
        public string nm_area { get; set; }
        public string address { get; set; }
    }

    public class MemberInfoClaimPara
    {
        public string no_kartu { get; set; }
        public string kd_paket { get; set; }
        public string kd_cus { get; set; }
        public string phone { get; set; }
    }

    public class RegistrasiStrukPara
    {
        public int errornumber { get; set; }
        public string messagestring { get; set; }
        /// <summary>
        /// The number of the claim just admitted, used later by the receipt, history and void
        /// requests.
        /// </summary>
        public string claim_no { get; set; }
    }

    public class AdmissionViewResult
    {
        public StatusPara Status { get; set; }
        public RegistrasiStrukPara Data { get; set; }
    }

    public class StrukPendaftaranPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string claim_no { get; set; }
        public string provider_code { get; set; }
    }

    public class StrukPendaftaranResult
    {
        public int errornumber { get; set; }
        public string messagestring { get; set; }
        public string claim_no { get; set; }
        public DateTime indate { get; set; }
        public string no_kartu { get; set; }
        public string member_no { get; set; }
        public string member_name { get; set; }
        public string nm_plan { get; set; }
        public string provider_code { get; set; }
        public string provider_name { get; set; }
    }

    public class ClaimHistoryPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string provider_code { get; set; }
        /// <summary>
        /// nm names the column to filter on and p_char its value; the tests use claim_no.
        /// </summary>
        public string nm { get; set; }
        public string p_char { get; set; }
        public DateTime indate { get; set; }
    }

    public class ClaimHistoryList
    {
        public string claim_no { get; set; }
        public string no_kartu { get; set; }
        public DateTime indate { get; set; }
        public string nm_plan { get; set; }
        /// <summary>
        /// The tests expect 100 for a new claim.
        /// </summary>
        public int st_claim { get; set; }
        public string nm_holding { get; set; }
        public string member_name { get; set; }
    }

    public class ClaimHistoryViewResult
    {
        public StatusPara Status { get; set; }
        public List<ClaimHistoryList> Data { get; set; }
    }

    /// <summary>
    /// Same keys as StrukPendaftaranPara, naming the claim to void at that provider.
    /// </summary>
    public class VoidPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string claim_no { get; set; }
        public string provider_code { get; set; }
    }
}
