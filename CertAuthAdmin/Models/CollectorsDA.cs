/*
 * Reads the full collector table through a stored procedure and turns each row into a
 * CollectorsLst holding identity, postal address, contact details, display flags, status and
 * timestamp. GetAll builds a fresh connection from the global connection string on each call and
 * returns a new list, so callers share no state with it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using CertAuth.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace CertAuthAdmin.Models
{
    public class CollectorsDA
    {
        public List<CollectorsLst> tbl { get; set; }

        private List<SelectListItem> Sli { get; set; }

        /// <summary>
        /// Takes no filter. Every row the procedure returns is mapped and added in reader order,
        /// and an empty result yields an empty list.
        /// </summary>
        public IEnumerable<CollectorsLst> GetAll()
        {
            string connstr = Globals.connStr;
            List<CollectorsLst> lst = new List<CollectorsLst>();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlCommand cmd = new SqlCommand("Collectors_GetAll", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                conn.Open();
                SqlDataReader sqlreader = cmd.ExecuteReader();
                while (sqlreader.Read())
                {
                    CollectorsLst clst1 = new CollectorsLst();
                    // Id, the two display flags and TimeStamp are unboxed with direct casts. Each
                    // of those columns must therefore be non-NULL and of a matching integer, bit
                    // or date/time type, or the read throws InvalidCastException. The text columns
                    // instead map NULL to an empty string through ToString.
                    clst1.Id = (int)sqlreader["Id"];
                    clst1.UserKey = sqlreader["UserKey"].ToString();
                    clst1.CollectorFirstName = sqlreader["CollectorFirstName"].ToString();
                    clst1.CollectorLastName = sqlreader["CollectorLastName"].ToString();
                    clst1.CollectorAddress1 = sqlreader["CollectorAddress1"].ToString();
                    clst1.CollectorAddress2 = sqlreader["CollectorAddress2"].ToString();
                    clst1.CollectorCity = sqlreader["CollectorCity"].ToString();
                    clst1.CollectorProvince = sqlreader["CollectorProvince"].ToString();
                    clst1.CollectorCountry = sqlreader["CollectorCountry"].ToString();
                    clst1.CollectorPostalCode = sqlreader["CollectorPostalCode"].ToString();
                    clst1.EmailAddress = sqlreader["EmailAddress"].ToString();
                    clst1.CollectorPhone = sqlreader["CollectorPhone"].ToString();
                    clst1.CollectorCellPhone = sqlreader["CollectorCellPhone"].ToString();
                    clst1.DisplayName = (bool)sqlreader["DisplayName"];
                    clst1.DisplayEmail = (bool)sqlreader["DisplayEmail"];
                    clst1.Status = sqlreader["Status"].ToString();
                    clst1.TimeStamp = (DateTime)sqlreader["TimeStamp"];
                    clst1.collectorDisplayName = sqlreader["collectorDisplayName"].ToString();
                    lst.Add(clst1);
                }
                conn.Close();
            }
            return lst;
        }
    }
}
