/*
 * Manages RFID tag master records: it inserts a tag, lists tags with vendor and status text, and
 * finds tags not linked to an item, which GetSlctItms turns into dropdown options. The ADO.NET
 * methods each open a fresh connection from the global connection string. GetOneItem instead reads
 * through the Entity Framework context passed to the constructor.
 */
using CertAuth.Domain;
using CertAuth.Data;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CertAuthAdmin.Models
{
    public class RFIDTagMstrDA
    {
        private readonly CertAuthContext _context;

        public RFIDTagMstrDA(CertAuthContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns true only when the procedure reports exactly one affected row. An exception
        /// thrown by ExecuteNonQuery is caught and leaves rowsAffected at 0, so the caller gets
        /// false. An exception from conn.Open is outside the try and propagates to the caller.
        /// </summary>
        public bool InsertTagMstr(RFIDTagMstr TagMstr)
        {
            string connstr = Globals.connStr;

            bool blnRtn = false;
            int rowsAffected = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlCommand cmd = new SqlCommand("RFIDTagMstr_Insert", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TagUID", TagMstr.TagUID);
                cmd.Parameters.AddWithValue("@TagSignature", TagMstr.TagSignature);
                cmd.Parameters.AddWithValue("@TagEncryption", "");
                cmd.Parameters.AddWithValue("@SoldToVendorKey", TagMstr.SoldToVendorKey);
                cmd.Parameters.AddWithValue("@Status", TagMstr.Status);
                cmd.Parameters.AddWithValue("@TimeStamp", TagMstr.TimeStamp);
                conn.Open();
                try
                {
                    rowsAffected = cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    blnRtn = false;
                }
                conn.Close();

                // Example: 1 affected row returns true. 0 rows, or any other count the procedure
                // reports, returns false.
                if (rowsAffected == 1)
                {
                    blnRtn = true;
                }
            }
            return blnRtn;
        }


        public IEnumerable<RFIDTagMstr_WD> GetAll_WD()
        {
            string connstr = Globals.connStr;
            List<RFIDTagMstr_WD> lst = new List<RFIDTagMstr_WD>();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlCommand cmd = new SqlCommand("RFIDTagMstr_SelectAll_WD", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                conn.Open();
                SqlDataReader sqlreader = cmd.ExecuteReader();
                while (sqlreader.Read())
                {
                    RFIDTagMstr_WD rfidmstrWD1 = new RFIDTagMstr_WD();
                    rfidmstrWD1.Id = (int)sqlreader["Id"];
                    rfidmstrWD1.TagUID = sqlreader["TagUID"].ToString();
                    rfidmstrWD1.TagSignature = sqlreader["TagSignature"].ToString();
                    // SoldToVendorKey is read as text so that a NULL, which ToString renders as
                    // empty, can become 0. Otherwise the text is parsed: a column value of 42
                    // gives "42" and then 42.
                    string soldToVendorKey = sqlreader["SoldToVendorKey"].ToString();
                    if (soldToVendorKey == "")
                    {
                        rfidmstrWD1.SoldToVendorKey = 0;
                    }
                    else
                    {
                        rfidmstrWD1.SoldToVendorKey =  Convert.ToInt32(soldToVendorKey);
                    }
                    rfidmstrWD1.VendorName = sqlreader["VendorName"].ToString();
                    rfidmstrWD1.Status = sqlreader["Status"].ToString();
                    rfidmstrWD1.StatusDesc = sqlreader["StatusDesc"].ToString();
                    rfidmstrWD1.TimeStamp = (DateTime)sqlreader["TimeStamp"];
                    lst.Add(rfidmstrWD1);
                }
                conn.Close();
            }
            return lst;
        }


        /// <summary>
        /// Returns tags whose RFIDKey is NULL or 0, each with its UID and item name. The
        /// procedure's rows are filtered again here, so a row with a non-zero key is skipped even
        /// if the procedure returns it.
        /// </summary>
        public IEnumerable<RFIDTagMstr_UnAssigned> GetUnAssigneds()
        {
            string connstr = Globals.connStr;
            List<RFIDTagMstr_UnAssigned> lst = new List<RFIDTagMstr_UnAssigned>();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlCommand cmd = new SqlCommand("RFIDTagMstr_Select_Unassigned", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure; 
                conn.Open();
                SqlDataReader sqlreader = cmd.ExecuteReader();
                while (sqlreader.Read())
                {
                    RFIDTagMstr_UnAssigned rfidmstrTagWD = new RFIDTagMstr_UnAssigned();
                    rfidmstrTagWD.Id = (int)sqlreader["Id"];
                    rfidmstrTagWD.TagUID = sqlreader["TagUID"].ToString();
                    // Example: NULL gives "" and RFIDKey 0, so the row is kept. A value of 17
                    // gives "17", is cast to 17, and the row is dropped at the check below.
                    string rfidKey = sqlreader["RFIDKey"].ToString();
                    if  (rfidKey != "" )
                    {
                        rfidmstrTagWD.RFIDKey = (int)sqlreader["RFIDKey"];
                    } 
                    else
                    {
                        rfidmstrTagWD.RFIDKey = 0 ;
                    }
                    rfidmstrTagWD.ItemName = sqlreader["ItemName"].ToString();
                    if (rfidmstrTagWD.RFIDKey == 0)
                    {
                        lst.Add(rfidmstrTagWD);
                    }

                }
                conn.Close();
            }
            return lst;
        }


        /// <summary>
        /// Builds dropdown options from the unassigned tags, with the tag Id as value and the UID
        /// as text. blnSelect is false on every pass, so no option comes back selected.
        /// </summary>
        public List<SelectListItem> GetSlctItms()
        {
            var lst = GetUnAssigneds();
            var lst1 = new List<SelectListItem>();
            bool blnSelect = false;
            foreach (var ss1 in lst)
            {
                lst1.Add(new SelectListItem { Value = ss1.Id.ToString(), Text = ss1.TagUID, Selected = blnSelect });
                blnSelect = false;
            }
            return lst1;
        }

        /// <summary>
        /// Looks up one tag by primary key through the context and returns it as a single option
        /// marked selected, with Id as value and UID as text.
        /// </summary>
        public List<SelectListItem> GetOneItem(int? RFKEy)
        {
            var lst = _context.RFIDTagMstr.FirstOrDefault(m => m.Id == RFKEy);
            var lst1 = new List<SelectListItem>();
            lst1.Add(new SelectListItem { Value = lst.Id.ToString(), Text = lst.TagUID, Selected = true });
            return lst1;
        }

    }
}
