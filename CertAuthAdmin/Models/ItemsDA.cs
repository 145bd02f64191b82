/*
 * Fetches all items through a stored procedure and maps them into Items_WD objects. Each row
 * carries the raw codes alongside a vendor name and a status description. Each call opens its own
 * connection from the global connection string and returns a newly built list.
 */
using CertAuth.Domain;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;

namespace CertAuthAdmin.Models
{
    public class ItemsDA
    {
        public List<Items_WD> tbl { get; set; }
         

        /// <summary>
        /// Every returned row is kept, in reader order. No rows gives an empty list.
        /// </summary>
        public IEnumerable<Items_WD> GetAll_WD()
        {
            string connstr = Globals.connStr;
            List<Items_WD> lst = new List<Items_WD>();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlCommand cmd = new SqlCommand("Items_GetAllWD", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                conn.Open();
                SqlDataReader sqlreader = cmd.ExecuteReader();
                while (sqlreader.Read())
                {
                    Items_WD iwd1 = new Items_WD();
                    iwd1.Id = (int)sqlreader["Id"];
                    iwd1.ItemType = sqlreader["ItemType"].ToString();
                    iwd1.ItemSubType = sqlreader["ItemSubType"].ToString();
                    iwd1.Category = sqlreader["Category"].ToString();
                    iwd1.SubCategory = sqlreader["SubCategory"].ToString();
                    iwd1.League = sqlreader["League"].ToString();
                    iwd1.Team = sqlreader["Team"].ToString();
                    iwd1.Entity = sqlreader["Entity"].ToString();
                    iwd1.ItemName = sqlreader["ItemName"].ToString();
                    iwd1.Description = sqlreader["Description"].ToString();
                    iwd1.InitialDate = (DateTime)sqlreader["InitialDate"];
                    // The column is named InitialAuthentication but is stored in InitialVendorKey.
                    // This value, Id, RFIDKey and both date columns are direct casts, so a NULL in
                    // any of them throws rather than falling back to a default.
                    iwd1.InitialVendorKey = (int)sqlreader["InitialAuthentication"];
                    iwd1.InitialVendorName = sqlreader["InitialVendorName"].ToString();
                    iwd1.RFIDKey = (int)sqlreader["RFIDKey"];
                    iwd1.TagUID = sqlreader["TagUID"].ToString();
                    iwd1.Status = sqlreader["Status"].ToString();
                    iwd1.StatusDesc = sqlreader["StatusDesc"].ToString();
                    iwd1.TimeStamp = (DateTime)sqlreader["TimeStamp"];
                    lst.Add(iwd1);
                }
                conn.Close();
            }
            return lst;
        }
    }
}
