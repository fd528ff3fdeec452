/*
 * Request and response shapes of the membership jobs: member lookup, fingerprint and photo
 * registration, closing, and contact updates. Requests carry p_user_no and p_token next to the
 * member key, and responses pair a StatusPara with a member, a list or a single value. Property
 * names follow the JSON fields and the database columns.
 */
using System;
using System.Collections.Generic;

namespace SelveVik.Models
{
    public class GetMemberPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        /// <summary>
        /// para names the column to search and value its content; the tests expect a column name
        /// that is not a plain name to be refused.
        /// </summary>
        public string para { get; set; }
        public string value { get; set; }
    }

    public class GetMemberByMemberNoPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string member_no { get; set; }
    }

    public class GetMemberByNoKartuPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string no_kartu { get; set; }
        /// <summary>
        /// The tests always send 1.
        /// </summary>
        public int flag { get; set; }
    }

    public class MembershipList
    {
        public string member_no { get; set; }
        public string emp_no { get; set; }
        public string no_kartu { get; set; }
        public string no_ktp { get; set; }
        public string email { get; set; }
        public string no_telp { get; set; }
        public string member_name { get; set; }
        public string nm_cus { get; set; }
        public string nm_Holding { get; set; }
        /// <summary>
        /// Returned as text labels, not the stored codes: the tests expect "PASANGAN" and
        /// "Perempuan" for sta_member 2 and sex F.
        /// </summary>
        public string fam_status { get; set; }
        public DateTime birth_date { get; set; }
        public string sex { get; set; }
        /// <summary>
        /// A string here, while IsClosingViewResult.finger_status is an int; the tests expect
        /// "Open" before closing.
        /// </summary>
        public string finger_status { get; set; }
        /// <summary>
        /// Nullable, so a member with no registration date maps to null.
        /// </summary>
        public DateTime? finger_register_date { get; set; }
        public string photo_status { get; set; }
        public DateTime? photo_register_date { get; set; }
        public string kd_cus { get; set; }
        /// <summary>
        /// The tests expect the difference of the calendar years.
        /// </summary>
        public int umur { get; set; }
        /// <summary>
        /// Base64 of the photo file.
        /// </summary>
        public string photo { get; set; }
        /// <summary>
        /// The tests expect the TCAdmission setting here.
        /// </summary>
        public string tc_admission { get; set; }
    }

    public class MembershipViewResult
    {
        public StatusPara Status { get; set; }
        public List<MembershipList> Data { get; set; }
    }

    public class BenefitPesertaList
    {
        public string kd_plan { get; set; }
        public string nm_plan { get; set; }
        public string kd_plan_dtl { get; set; }
    }

    public class TCList
    {
        public string kd_plan { get; set; }
        public string ket { get; set; }
    }

    /// <summary>
    /// One member with its plan benefits and the terms of those plans; Eligible and
    /// GetMemberByMemberNo both return this shape.
    /// </summary>
    public class MembershipByMemberNoViewResult
    {
        public StatusPara Status { get; set; }
        public MembershipList Data { get; set; }
        public List<BenefitPesertaList> Benefit { get; set; }
        public List<TCList> TC { get; set; }
    }

    public class InsertFingerPrintPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string member_no { get; set; }
        public string fingername { get; set; }
        public int fingerindex { get; set; }
        /// <summary>
        /// One row per member and fingerindex is expected; posting an index again replaces the
        /// template.
        /// </summary>
        public string fingertemplate { get; set; }
    }

    /// <summary>
    /// Status-only reply shared by the finger, photo, closing and contact update jobs in the tests.
    /// </summary>
    public class InsertFingerResultResult
    {
        public StatusPara Status { get; set; }
    }

    public class UploadPhotoPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string member_no { get; set; }
        /// <summary>
        /// The tests expect an empty value to be refused.
        /// </summary>
        public string file_base64 { get; set; }
    }

    public class ClosingFingerPhotoPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string member_no { get; set; }
    }

    public class UpdatePhoneEmailPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string member_no { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string no_ktp { get; set; }
    }

    public class FingerDtlPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string member_no { get; set; }
    }

    public class FingerDtlList
    {
        public string member_no { get; set; }
        public string fingername { get; set; }
        public int fingerindex { get; set; }
        public string fingertemplate { get; set; }
        public DateTime createddate { get; set; }
        public string createdby { get; set; }
        public DateTime moddate { get; set; }
    }

    public class FingerDtlViewResult
    {
        public StatusPara Status { get; set; }
        public List<FingerDtlList> Data { get; set; }
    }

    public class PhotoViewResult
    {
        public StatusPara Status { get; set; }
        public string file_base64 { get; set; }
    }

    public class IsClosingPara
    {
        public string p_user_no { get; set; }
        public string p_token { get; set; }
        public string member_no { get; set; }
    }

    public class IsClosingViewResult
    {
        public StatusPara Status { get; set; }
        /// <summary>
        /// The tests expect 1 once closing is done and 0 otherwise.
        /// </summary>
        public int finger_status { get; set; }
    }
}
