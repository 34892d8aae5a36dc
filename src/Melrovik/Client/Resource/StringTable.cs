/*
 * Holds user-interface text as static readonly strings grouped into nested static classes, each
 * made by decoding Base64 UTF-16 text through StringDecoder. A nested class decodes all its
 * strings together when it is first used, so invalid Base64 in any one field would appear as a
 * type initialization failure on first access to any field of that class. Some fields join several
 * decoded pieces. Several fields share identical encoded text and therefore hold equal strings.
 */
using Melrovik.Client;

namespace Melrovik.Client.Resource
{
    /// <summary>
    /// The outer class has no members of its own; only the nested static classes carry strings, and
    /// each is initialized independently of the others.
    /// </summary>
    public class StringTable
    {
        /// <summary>
        /// lbBuildDate is the only field in this table that is not produced by decoding.
        /// </summary>
        public static class AboutMe
        {
            public static readonly string formTitle = StringDecoder.DecodeBase64Text("c1GOTiAAewAwAH0AIAA=");
            public static readonly string lbVersion = StringDecoder.DecodeBase64Text("SHIsZxr/IAB7ADAAfQA=");
            public static readonly string lbProductionName = StringDecoder.DecodeBase64Text("ewAwAH0A");
            public static readonly string lbBuildDate = string.Empty;
            public static readonly string lnkCopyright = StringDecoder.DecodeBase64Text("ewAwAH0AIAAgAEhyQ2dAYgln");
        }

        /// <summary>
        /// btnCancel here and Common.btnCancel share the same encoded text, as do btnOk and
        /// Common.TitleConfirm, so they hold equal strings but are declared separately; changing
        /// one leaves the other as it was.
        /// </summary>
        public static class DialogButton
        {
            public static readonly string btnYes = StringDecoder.DecodeBase64Text("L2Y=");
            public static readonly string btnNo = StringDecoder.DecodeBase64Text("JlQ=");
            public static readonly string btnCancel = StringDecoder.DecodeBase64Text("1lOIbQ==");
            public static readonly string btnRetry = StringDecoder.DecodeBase64Text("zZHViw==");
            public static readonly string btnOk = StringDecoder.DecodeBase64Text("bniaWw==");
            public static readonly string btnIgnore = StringDecoder.DecodeBase64Text("UB9ber5y");
        }

        /// <summary>
        /// 系统配置
        /// </summary>
        public static class SystemConfig
        {
            /// <summary>
            /// Joined from three separately decoded pieces, so each piece must be valid Base64 of
            /// whole UTF-16 code units on its own, because decoding happens before the join.
            /// </summary>
            public static readonly string Changed = StringDecoder.DecodeBase64Text("Ihhxjw==") + StringDecoder.DecodeBase64Text("5L2/") + StringDecoder.DecodeBase64Text("qmGyj1aR8XSugE+Tu5Gk9YY=");
            public static readonly string BackupSuccess = StringDecoder.DecodeBase64Text("sLmQZ2Jar3Q+iASRFFp3");
            public static readonly string BackupFail = StringDecoder.DecodeBase64Text("sLmQZ1d5u5IyfwKT");
            public static readonly string RestoreSuccess = StringDecoder.DecodeBase64Text("2I+fUxBin1ICMA==");
            public static readonly string RestoreFail = StringDecoder.DecodeBase64Text("2I+fUzFZJY0CMA==");
            public static readonly string RestoreFileNotFound = StringDecoder.DecodeBase64Text("2I+fUyxYEHNRZKmRd1JHkYxnbFW2dGhZ");
            public static readonly string RestoreFileTypeFail = StringDecoder.DecodeBase64Text("2I+fUyFuAHS9T9yMIF2BiB1kSY2QdGhZMMtvWA==");
            public static readonly string RestoreDBVersionFail = StringDecoder.DecodeBase64Text("2I+fUyFuAHSyThlck1Gq3W1jBJFngINs");
        }

        /// <summary>
        /// Close here shares its encoded text with Common.Button_Close.
        /// </summary>
        public static class XFormMenu
        {
            public static readonly string Minimize = StringDecoder.DecodeBase64Text("AGcPXBZT");
            public static readonly string Maxmize = StringDecoder.DecodeBase64Text("AGcnWRZT");
            public static readonly string Restore = StringDecoder.DecodeBase64Text("YmANWQ==");
            public static readonly string Close = StringDecoder.DecodeBase64Text("DJHVik0=");
        }

        /// <summary>
        /// Fields are read by name, so their order carries no meaning; each added field adds one
        /// more decode at this class's first use.
        /// </summary>
        public static class Common
        {
            public static readonly string TitleConfirm = StringDecoder.DecodeBase64Text("bniaWw==");
            public static readonly string btnCancel = StringDecoder.DecodeBase64Text("1lOIbQ==");
            public static readonly string btnPrevious = StringDecoder.DecodeBase64Text("h2ROXg==");
            public static readonly string btnNext = StringDecoder.DecodeBase64Text("h2loXg==");
            public static readonly string btnApply = StringDecoder.DecodeBase64Text("lF4odQ==");
            public static readonly string btnHelp = StringDecoder.DecodeBase64Text("Ll6pUg==");
            public static readonly string btnTest = StringDecoder.DecodeBase64Text("S23Viy4ALgAuAA==");
            public static readonly string btnBrowse = StringDecoder.DecodeBase64Text("PzlJddaIxYs=");

            public static readonly string Button_Close = StringDecoder.DecodeBase64Text("DJHVik0=");
            public static readonly string Error = StringDecoder.DecodeBase64Text("GZXviw==");
            public static readonly string Notice = StringDecoder.DecodeBase64Text("94vobA9h");
            public static readonly string Delete = StringDecoder.DecodeBase64Text("aotcjw==");
            public static readonly string Modify = StringDecoder.DecodeBase64Text("7k85ZQ==");
            public static readonly string Add = StringDecoder.DecodeBase64Text("sGWeWA==");
            public static readonly string Save = StringDecoder.DecodeBase64Text("K2iLhw==");
            public static readonly string OperateDeny = StringDecoder.DecodeBase64Text("LI9eUXKcUpFcpoeUOJWEkZeQB5FWdZpUzZHViwW/Qg==");

            public static readonly string AutoTitle = StringDecoder.DecodeBase64Text("6oGoUvRmsGXQYzp5");

            /// <summary>
            /// To change any message, re-encode the complete replacement text as UTF-16
            /// little-endian Base64; a partial or wrongly encoded value throws on decoding or
            /// decodes to garbled text.
            /// </summary>
            public static readonly string ConnectError = StringDecoder.DecodeBase64Text("akDWhdlM/4RloIqUXJFCVC5cU4hkLlTmim0RVE5RUJFclQ==");
            public static readonly string ConnectTimeout = StringDecoder.DecodeBase64Text("holakVd0p1BXacyRbpH8TMFQrlRokEB2UpCYkI7njnWuYOBr");
            public static readonly string UpdaterNotFound = StringDecoder.DecodeBase64Text("U9BkceiXq3VIlMGRbpGdS8hQu1gLZhdMxGo9gmqLhJEHings");
            public static readonly string ConnectServer = StringDecoder.DecodeBase64Text("+4uOnFdIYyeVr40ABlJnVwFRU1PKUZNO");
            public static readonly string InternalServerError = StringDecoder.DecodeBase64Text("DWehUmhWGZXviwz/94sNeg5UzZHViwIw");
            public static readonly string PermissionError = StringDecoder.DecodeBase64Text("LI9eUXKcAFN9QlXOoXqOeD5So075UyhZHZSekA==");
            public static readonly string NetworkOnline = StringDecoder.DecodeBase64Text("OpGrn3aINXSp5IknVluBkfeQOJWEkZeQB5FWdZqU4lpOQR5o");
            public static readonly string NetworkOffline = StringDecoder.DecodeBase64Text("OpGrn3aINXSp5IknVluBkfeQU1N4YYVQNlgJZvZloXSRziWJ");
            public static readonly string PrintError = StringDecoder.DecodeBase64Text("Kmd+YjBS71ModYR2U2JwUzpn");
            public static readonly string IOError = StringDecoder.DecodeBase64Text("GIrCZv6NmVVAlF2Qln5oVjBSF1prT2bCglRuhQ6Ts1f0hAhh");
            public static readonly string ExportExcel = StringDecoder.DecodeBase64Text("5loslStrKmctUfWQHWjIagJTt5Qmhb1QVlPUZ9BxA12v");
            public static readonly string PrintPreview = StringDecoder.DecodeBase64Text("PJCSnGwXfVZkYr2Fklu344bxggKV741khJVPkMU=");
            public static readonly string ExportExcelOK = StringDecoder.DecodeBase64Text("5PyAVU+W0VQiW9xpQmp2ogJOlw==");
        }

        /// <summary>
        /// National and NationalManager, Province and ProvinceManager, and Company and
        /// CompanyManager each share identical encoded text, so each pair holds equal strings;
        /// Unknown is joined from two decoded pieces.
        /// </summary>
        public static class Role
        {
            //国级
            public static readonly string National = StringDecoder.DecodeBase64Text("LU4uWaF7BnQodTdi");
            //国级管理
            public static readonly string NationalManager = StringDecoder.DecodeBase64Text("LU4uWaF7BnQodTdi");
            //国级审计
            public static readonly string NationalAudit = StringDecoder.DecodeBase64Text("LU4uWaFboYsodTdi");
            //审计
            public static readonly string Audit = StringDecoder.DecodeBase64Text("oVuhiyh1N2I=");
            //省级
            public static readonly string Province = StringDecoder.DecodeBase64Text("AXenfqF7BnQodTdi");
            //省级管理
            public static readonly string ProvinceManager = StringDecoder.DecodeBase64Text("AXenfqF7BnQodTdi");
            //省级审计
            public static readonly string ProvinceAudit = StringDecoder.DecodeBase64Text("AXenfqFboYsodTdi");
            //企业
            public static readonly string Company = StringDecoder.DecodeBase64Text("eZjudvpevosodTdi");
            //企业管理
            public static readonly string CompanyManager = StringDecoder.DecodeBase64Text("eZjudvpevosodTdi");
            //企业财务主管
            public static readonly string CompanyFinanceManager = StringDecoder.DecodeBase64Text("eZjudiKNoVKhewZ0KHU3Yg==");
            //企业财务
            public static readonly string CompanyFinance = StringDecoder.DecodeBase64Text("eZjudiKNoVIaTqFSKHU3Yg==");
            //财务
            public static readonly string Finance = StringDecoder.DecodeBase64Text("oIV7T4S1");
            //未知角色
            public static readonly string Unknown = StringDecoder.DecodeBase64Text("dGREUOxlzZGwjV4MViOTkU4=") + StringDecoder.DecodeBase64Text("CGGIdQ==");
        }
    }
}
