using System;

namespace ralvoria.Libraries
{
    /// <summary>
    /// Server addresses of each campus and the defaults the pages share.
    /// </summary>
    public static class MobileConfig
    {
        public static string AdmissionsLink => "https://erpmc.campus.example/admissions/";
        public static string AdmissionsDocsLink => AdmissionsLink + "docs/";
        public static string PaymentLink => "https://erpmc.campus.example/payments/";
        public static string Version4api => "https://portal.campus.example/api/";
        public static string MainCampusStaffPhotolink => GetHost("Main Campus") + "photos/staff/";

        static string GetHost(string campus)
        {
            switch (campus)
            {
                case "Kampala Campus": return "https://erpkc.campus.example/";
                case "Females Campus": return "https://erpfc.campus.example/";
                case "Arua Campus": return "https://erpac.campus.example/";
                default: return "https://erpmc.campus.example/";
            }
        }

        public static string GetWebAddress(string campus) => GetHost(campus) + "api/";
        public static string GetPhotoAddress(string campus) => GetHost(campus) + "photos/students/";
        public static string GetStaffPhotoAddress(string campus) => GetHost(campus) + "photos/staff/";
        public static string GetContentAddress(string campus) => GetHost(campus) + "content/";
        public static string GetCourseWorkLink(string campus) => GetHost(campus) + "coursework/";

        public static string GetCampusCode(string campus)
        {
            switch (campus)
            {
                case "Kampala Campus": return "2";
                case "Females Campus": return "3";
                case "Arua Campus": return "4";
                default: return "1";
            }
        }

        public static string GetV4CampusCode(string campus) => GetCampusCode(campus);

        /// <summary>
        /// Coursework marks are totalled as the sum of the five assessments.
        /// </summary>
        public static string get_coursework_compForm() => "SUM";

        /// <summary>
        /// The current period of the study system: quarters 1-4 by calendar quarter; semesters and
        /// terms 1-3 of an academic year that starts in July (as the pages' year lists do).
        /// </summary>
        public static string DefaultSemester(string studySystem, string campus)
        {
            int month = DateTime.Today.Month;
            if (studySystem == "Quarter") return ((month - 1) / 3 + 1).ToString();
            return month >= 7 ? "1" : month <= 5 ? "2" : "3";
        }
    }
}
