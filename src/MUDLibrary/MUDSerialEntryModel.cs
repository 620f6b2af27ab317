/*
 * Holds one serial's lookup result with its auth token, token time and download list, and renders
 * it as display text or as separator-joined export rows. ExportHeader and ExportText list the same
 * eight columns in the same order, so they must change together. Token age is measured from
 * AuthenticationDateTime against local time, and the token counts as expired from seven days on.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MUDLibrary
{
    public class MUDSerialEntryModel
    {
        public string SN { get; set; }
        public string Article { get; set; }
        public string Orderkey { get; set; }
        public string CMAT { get; set; }
        public string CMAT_CPU { get; set; }
        public string CMAT_OS { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// The date is nullable; a null date prints as empty in every text output.
        /// </summary>
        public DateTime? date { get; set; }
        public string OS_Description { get; set; }
        public string Article_Description { get; set; }
        public AuthToken AuthenticationToken { get; set; }
        public DateTime AuthenticationDateTime { get; set; }
        public List<string> FilesToDownload { get; set; }
        public int TotalFileSizeInMB { get; set; }
        public string DisplayText()
        {
            StringBuilder text = new StringBuilder();

            text.Append("Serial Number: " + SN 
                                        + "\r\nOrderkey: " + Orderkey 
                                        + "\r\nIPC Type: " + Article_Description 
                                        + "\r\n" + $"OS Type: {OS_Description}" 
                                                 + $"\r\nLast Production Date: {date}"
                                                 + $"\r\nToken Generated: {AuthenticationDateTime}" 
                                                 + $"\r\nTotal download size: {TotalFileSizeInMB} MB"
                                       );

            // The files are appended as "Files: a, b, c"; a null or empty list adds nothing.
            if (FilesToDownload != null)
            {
                bool first = true;
                foreach (string file in FilesToDownload)
                {
                    if (first == true)
                    {
                        text.Append("\r\nFiles: " + file);
                        first = false;
                    }
                    else
                    {
                        text.Append(", " + file);
                    }
                }
            }

            return text.ToString();
        }

        public string ShortDisplayText()
        {
            // Unlike DisplayText, this leaves out the production date and the file list.
            return $"Serial Number: {SN}" 
                   + $"\r\nOrderkey: {Orderkey}" 
                   + $"\r\nIPC Type: {this.Article_Description}"
                   + $"\r\nOS Type: {OS_Description}" 
                   + $"\r\nToken Generated: {AuthenticationDateTime}"
                   + $"\r\nTotal Download Size: {TotalFileSizeInMB} MB";
        }

        public string ExportHeader(string separator)
        {
            return   "Serial Number:" + separator 
                   + "ArticleNum:" + separator
                   +"Orderkey:" + separator 
                   + "IPC Type:" + separator 
                   + "OS Type:" + separator 
                   + "Last Production Date:" + separator 
                   + "Token Generated:" + separator 
                   + "Total Download Size:";
        }

        public string ExportText(string separator)
        {
            // The size value carries a " MB" suffix, while its header column has none.
            return $"{SN}{separator}{Article}{separator}{Orderkey}{separator}{Article_Description}{separator}{OS_Description}{separator}{date}{separator}{AuthenticationDateTime}{separator}{TotalFileSizeInMB} MB";
        }

        public TimeSpan AgeOfValidationToken()
        {
            // DateTime.Now is local time, so AuthenticationDateTime should be local too; an unset
            // value (year 1) gives a huge age and so counts as expired.
            return DateTime.Now.Subtract(AuthenticationDateTime);
        }

        public bool IsValidationTokenExpired()
        {
            bool result = false;
            // The check uses >=, so exactly 7.0 days counts as expired while 6.9 days is still
            // valid.
            if(AgeOfValidationToken().TotalDays >= 7)
            {
                result = true;
            }
            return result;
        }
    }
}
