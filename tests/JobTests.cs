/*
 * Drives each job end to end as a terminal would, posting JSON with the seeded user and token
 * through helper methods and reading the reply as the app's model types. Some checks bypass the
 * API and read the tables through DapperServices or the FTP folder through FTPClass21. All tests
 * share one client and one seeded data set, and no test removes what it adds, so each assertion
 * picks members, finger indexes or fresh claim numbers that other tests do not disturb.
 */
using Dapper;
using Newtonsoft.Json.Linq;
using SelveVik.Classes;
using SelveVik.Context;
using SelveVik.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using Xunit;

namespace SelveVik.Tests
{
    // Each job as a terminal calls it: Web API in memory, configured by WebApiConfig.Register; the database through
    // the SQL Server stand-in on PostgreSQL, the photos on vsftpd (deploy/test.sh starts both, the database empty).
    public class JobTests
    {
        /// <summary>
        /// Every test but the 401 one sends these Basic credentials, so they must equal ApiUser and
        /// ApiPassword for requests to reach the actions.
        /// </summary>
        private static readonly HttpClient Client = CreateClient("edc", "edc-terminal");
        /// <summary>
        /// The constructor ignores its argument, so null is enough; the connection comes from the
        /// Nornero entry.
        /// </summary>
        private static readonly IDapper Db = new DapperServices(null);
        /// <summary>
        /// Arbitrary bytes, compared exactly after the FTP round trip and as base64 in replies.
        /// </summary>
        private static readonly byte[] Photo = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
        private const string PhotoFolder = "LocalUser/nornero/H1/C1/2026/03/05";  // holding/customer/year/month/day of createddate

        /// <summary>
        /// Runs once per process, before the class is first used, so the seed is inserted only
        /// once.
        /// </summary>
        static JobTests()
        {
            Db.Execute(@"INSERT INTO tbl_user (user_no,auth_token,isactive) VALUES ('U1','T1',1)
 INSERT INTO tbl_provider (provider_code,st) VALUES ('P1',1)
 INSERT INTO tbl_provider_edc (user_no,provider_code) VALUES ('U1','P1')
 INSERT INTO tbl_customer_holding (kd_holding,nm_holding) VALUES ('H1','Holding Satu')
 INSERT INTO tbl_customer (kd_cus,nm_cus,kd_holding,is_tax_calculation) VALUES ('C1','Customer Pajak','H1',1),('C2','Customer Lain','H1',0)
 INSERT INTO tbl_plan (kd_plan,nm_plan) VALUES ('PL1','Rawat Jalan')
 INSERT INTO tbl_paket_plan (kd_plan_dtl,kd_plan,freetext1,freetext2) VALUES ('PD1','PL1','Bawa kartu peserta','')
 INSERT INTO tbl_customer_plan (kd_cus,kd_plan) VALUES ('C1','PL1')
 INSERT INTO tbl_provider_coverage (provider_code,kd_plan) VALUES ('P1','PL1')
 INSERT INTO tbl_membership (member_no,emp_no,no_kartu,no_ktp,member_name,kd_cus,sta_member,birth_date,sex,createddate)
 VALUES ('M1','E1','K1','KTP1','Budi','C1',1,'1990-06-01','M','2026-03-05'),
 ('M2','E2','K2','KTP2','Sari','C1',2,'1992-01-01','F','2026-03-05'),
 ('M3','E3','K3','KTP3','Adi','C2',3,'2015-01-01','M','2026-03-05')
 INSERT INTO tbl_membership_plan_dtl (member_no,kd_plan_dtl,is_suspend) VALUES ('M1','PD1',0),('M2','PD1',0),('M3','PD1',0)", null, CommandType.Text);
        }

        /// <summary>
        /// Builds a fresh in-memory server with the same registration as Application_Start, so
        /// relative routes such as Claim/Admission resolve under the api/ base; a null user sends
        /// no Authorization header.
        /// </summary>
        private static HttpClient CreateClient(string user, string password)
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            var client = new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/api/") };
            if (user != null)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            return client;
        }

        /// <summary>
        /// Overwrites p_user_no and p_token in any body, so each call acts as seeded user U1, and
        /// another token such as "bad" tests rejection. The reply is read as T without checking the
        /// status code, blocking on Result.
        /// </summary>
        private static T Post<T>(string route, object body, string token = "T1")
        {
            JObject json = JObject.FromObject(body);
            json["p_user_no"] = "U1";
            json["p_token"] = token;
            return Client.PostAsJsonAsync(route, json).Result.Content.ReadAsAsync<T>().Result;
        }

        private static StatusPara Finger(string member, int index, string template) =>
            Post<InsertFingerResultResult>("Membership/InsertFingerDtl",
                new { member_no = member, fingername = "finger" + index, fingerindex = index, fingertemplate = template }).Status;

        private static StatusPara Upload(string member) =>
            Post<InsertFingerResultResult>("Membership/UploadPhoto", new { member_no = member, file_base64 = Convert.ToBase64String(Photo) }).Status;

        private static StatusPara Closing(string member) =>
            Post<InsertFingerResultResult>("Membership/ClosingFingerPhoto", new { member_no = member }).Status;

        // four fingers, the photo, then closing
        private static StatusPara Register(string member)
        {
            for (int i = 1; i <= 4; i++) Finger(member, i, "template" + i);
            Upload(member);
            return Closing(member);
        }

        private static AdmissionViewResult Admit() =>
            Post<AdmissionViewResult>("Claim/Admission",
                new { member_no = "M1", provider_code = "P1", provider_name = "Klinik Satu", kd_plan = "PL1", terminal_id = "EDC1" });

        /// <summary>
        /// Lists today's claims of P1 whose claim_no equals the given number.
        /// </summary>
        private static List<ClaimHistoryList> History(string claim) =>
            Post<ClaimHistoryViewResult>("Claim/ClaimHistory",
                new { provider_code = "P1", nm = "claim_no", p_char = claim, indate = DateTime.Today }).Data;

        private static MembershipByMemberNoViewResult Eligible(string card) =>
            Post<MembershipByMemberNoViewResult>("Membership/Eligible", new { no_kartu = card, flag = 1 });

        [Fact]
        public void Admission_registers_a_claim()
        {
            AdmissionViewResult result = Admit();
            Assert.Equal(0, result.Status.errornumber);
            Assert.False(string.IsNullOrEmpty(result.Data.claim_no));
        }

        [Fact]
        public void StrukPendaftaran_gives_the_receipt_of_the_claim()
        {
            string claim = Admit().Data.claim_no;
            // The receipt comes back as a bare JSON array, not wrapped in a StatusPara.
            StrukPendaftaranResult receipt = Assert.Single(Post<List<StrukPendaftaranResult>>("Claim/StrukPendaftaran",
                new { claim_no = claim, provider_code = "P1" }));
            Assert.Equal(claim, receipt.claim_no);
            Assert.Equal("Budi", receipt.member_name);
            Assert.Equal("Rawat Jalan", receipt.nm_plan);
        }

        [Fact]
        public void ClaimHistory_lists_todays_claims_by_column_and_value()
        {
            string claim = Admit().Data.claim_no;
            // Each admission is expected to get a new number, so one row is found although other
            // tests admit claims too.
            ClaimHistoryList row = Assert.Single(History(claim));
            Assert.Equal("Budi", row.member_name);
            Assert.Equal("Holding Satu", row.nm_holding);
            Assert.Equal(100, row.st_claim);
            var closed = new DynamicParameters();
            // A second claim is closed straight in the table, bypassing the API, to check that the
            // history shows st_claim as stored.
            closed.Add("@claim_no", Admit().Data.claim_no);
            Db.Execute("UPDATE tbl_claim SET st_claim=200 WHERE claim_no=@claim_no", closed, CommandType.Text);
            Assert.Equal(200, Assert.Single(History(closed.Get<string>("@claim_no"))).st_claim);
        }

        [Fact]
        public void Void_takes_the_claim_out_of_the_history()
        {
            string claim = Admit().Data.claim_no;
            ProcedureResult result = Post<ProcedureResult>("Claim/Void", new { claim_no = claim, provider_code = "P1" });
            Assert.Equal(0, result.errornumber);
            Assert.Empty(History(claim));
            // A second void of the same claim is expected to find nothing.
            Assert.Equal("Data Not Found", Post<ProcedureResult>("Claim/Void", new { claim_no = claim, provider_code = "P1" }).messagestring);
        }

        [Fact]
        public void GetMember_finds_members_by_a_column()
        {
            // K2 is M2, seeded with sta_member 2 and sex F; no test closes M2, so its
            // finger_status stays Open.
            MembershipList member = Assert.Single(Post<MembershipViewResult>("Membership/GetMember", new { para = "no_kartu", value = "K2" }).Data);
            Assert.Equal("M2", member.member_no);
            Assert.Equal("PASANGAN", member.fam_status);
            Assert.Equal("Perempuan", member.sex);
            Assert.Equal("Open", member.finger_status);
        }

        [Fact]
        public void GetMemberByMemberNo_gives_the_member_with_the_admission_terms()
        {
            MembershipByMemberNoViewResult result = Post<MembershipByMemberNoViewResult>("Membership/GetMemberByMemberNo", new { member_no = "M3" });
            Assert.Equal("Customer Lain", result.Data.nm_cus);
            Assert.Equal("ANAK", result.Data.fam_status);
            // Expected to equal the value that CommonManager.TCAdmission reads.
            Assert.Equal(ConfigurationManager.AppSettings["TCAdmission"], result.Data.tc_admission);
        }

        [Fact]
        public void Eligible_gives_member_benefits_terms_and_photo()
        {
            // Eligible needs a closed member, so M1 is registered first; other tests register M1
            // too, and each repeat must succeed.
            Assert.Equal(0, Register("M1").errornumber);
            MembershipByMemberNoViewResult result = Eligible("K1");
            Assert.Equal("Success", result.Status.messagestring);
            Assert.Equal(DateTime.Today.Year - 1990, result.Data.umur);
            Assert.Equal(Convert.ToBase64String(Photo), result.Data.photo);
            Assert.Equal("0|PL1", Assert.Single(result.Benefit).kd_plan);
            // PD1 is M1's only plan detail, and its term is in freetext1.
            Assert.Equal("Bawa kartu peserta", Assert.Single(result.TC).ket);
        }

        [Fact]
        public void InsertFingerDtl_keeps_one_row_a_finger_with_the_last_template()
        {
            // Index 7 is posted twice; the endpoint is expected to replace the template rather
            // than add a row.
            Assert.Equal(0, Finger("M2", 7, "first").errornumber);
            Finger("M2", 7, "second");
            FingerDtlList finger = Assert.Single(Db.GetAll<FingerDtlList>(
                "SELECT * FROM tbl_finger_dtl WHERE member_no='M2' AND fingerindex=7", null, CommandType.Text));
            Assert.Equal("second", finger.fingertemplate);
        }

        [Fact]
        public void UploadPhoto_puts_the_photo_in_the_members_folder()
        {
            Assert.Equal(0, Upload("M1").errornumber);
            // The photo is expected as M1.jpeg under M1's holding, customer and creation date
            // folders.
            Assert.Equal(Photo, new FTPClass21().DownloadFile("M1.jpeg", PhotoFolder));
        }

        [Fact]
        public void ClosingFingerPhoto_completes_the_member()
        {
            Assert.Equal("Success", Register("M1").messagestring);
            // Checks the stored flag directly, not through IsComplete.
            Assert.Equal(1, Db.Get<int>("SELECT finger_status FROM tbl_finger_photo WHERE member_no='M1'", null, CommandType.Text));
        }

        [Fact]
        public void UpdatePhoneEmail_changes_the_member()
        {
            // The reply is not checked; the change is read back through GetMemberByMemberNo.
            Post<InsertFingerResultResult>("Membership/UpdatePhoneEmail",
                new { member_no = "M3", email = "adi@example.com", phone = "0812", no_ktp = "KTP3" });
            MembershipByMemberNoViewResult result = Post<MembershipByMemberNoViewResult>("Membership/GetMemberByMemberNo", new { member_no = "M3" });
            Assert.Equal("adi@example.com", result.Data.email);
            Assert.Equal("0812", result.Data.no_telp);
        }

        [Fact]
        public void GetFingerDtlByMemberNo_lists_the_fingers()
        {
            // No other test posts index 8, so Contains holds beside the fingers that other tests
            // add.
            Finger("M2", 8, "template8");
            FingerDtlViewResult result = Post<FingerDtlViewResult>("Membership/GetFingerDtlByMemberNo", new { member_no = "M2" });
            Assert.Contains(result.Data, finger => finger.fingerindex == 8 && finger.fingertemplate == "template8");
        }

        [Fact]
        public void GetPhotoByMemberNo_gives_the_uploaded_photo()
        {
            Upload("M1");
            PhotoViewResult result = Post<PhotoViewResult>("Membership/GetPhotoByMemberNo", new { member_no = "M1" });
            Assert.Equal(0, result.Status.errornumber);
            Assert.Equal(Convert.ToBase64String(Photo), result.file_base64);
            // A bad token is expected to be refused on this route as well.
            Assert.Equal("You Are Not Authorize!", Post<PhotoViewResult>("Membership/GetPhotoByMemberNo", new { member_no = "M1" }, "bad").Status.messagestring);
            // M3 never gets a photo, so the lookup is expected to fail with 999.
            Assert.Equal(999, Post<PhotoViewResult>("Membership/GetPhotoByMemberNo", new { member_no = "M3" }).Status.errornumber);
        }

        [Fact]
        public void IsComplete_tells_whether_closing_is_done()
        {
            Register("M1");
            Assert.Equal(1, Post<IsClosingViewResult>("Membership/IsComplete", new { member_no = "M1" }).finger_status);
            // No test closes M3.
            Assert.Equal(0, Post<IsClosingViewResult>("Membership/IsComplete", new { member_no = "M3" }).finger_status);
        }

        [Fact]
        public void Requests_without_the_terminals_credentials_get_401()
        {
            var body = new { p_user_no = "U1", p_token = "T1", para = "no_kartu", value = "K1" };
            // No header, then a wrong password; both are expected to stop before the action, so
            // the valid token in the body is never read.
            Assert.Equal(HttpStatusCode.Unauthorized, CreateClient(null, null).PostAsJsonAsync("Membership/GetMember", body).Result.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, CreateClient("edc", "wrong").PostAsJsonAsync("Claim/Void", body).Result.StatusCode);
        }

        [Fact]
        public void A_wrong_token_is_not_authorized()
        {
            // Right Basic credentials but a wrong p_token: the rejection is expected to come from
            // the job itself, in the body.
            StatusPara member = Post<MembershipViewResult>("Membership/GetMember", new { para = "no_kartu", value = "K1" }, "bad").Status;
            Assert.Equal(999, member.errornumber);
            Assert.Equal("You Are Not Authorize!", member.messagestring);
            Assert.Equal("You Are Not Authorize!", Post<AdmissionViewResult>("Claim/Admission", new { member_no = "M1" }, "bad").Status.messagestring);
        }

        [Fact]
        public void GetMember_refuses_a_column_that_is_not_a_plain_name()
        {
            // A column name carrying SQL text is expected to be refused before any query.
            StatusPara status = Post<MembershipViewResult>("Membership/GetMember", new { para = "no_kartu='K1' OR 1", value = "K1" }).Status;
            Assert.Equal("Invalid Parameter!", status.messagestring);
        }

        [Fact]
        public void UploadPhoto_without_a_file_is_refused()
        {
            StatusPara status = Post<InsertFingerResultResult>("Membership/UploadPhoto", new { member_no = "M1", file_base64 = "" }).Status;
            Assert.Equal("File Tidak ditemukan !", status.messagestring);
        }

        [Fact]
        public void ClosingFingerPhoto_wants_the_minimum_fingers_and_the_photo()
        {
            // M3 has no fingers, so the count check fails first; M2 then gets four fingers but
            // never a photo, which moves the failure to the photo check.
            Assert.Contains("belum minimal 4 Jari", Closing("M3").messagestring);
            for (int i = 1; i <= 4; i++) Finger("M2", i, "template" + i);
            Assert.Equal("Photo tidak ditemukan!", Closing("M2").messagestring);
        }

        [Fact]
        public void Eligible_refuses_ineligible_cards_untaxed_customers_and_open_fingers()
        {
            // K9 matches no member; K3 is M3, whose customer C2 has is_tax_calculation 0; K2 is
            // M2, which is never closed.
            Assert.Equal("Peserta tidak eligible di provider ini", Eligible("K9").Status.messagestring);
            Assert.Equal(CommonManager.ErrEligibleTax(), Eligible("K3").Status.messagestring);
            Assert.Equal("Status Biometric/Finger dan Photo Belum Complete!", Eligible("K2").Status.messagestring);
        }
    }
}
