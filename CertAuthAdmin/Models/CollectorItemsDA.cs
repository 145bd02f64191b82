/*
 * Loads the items that belong to one collector through a stored procedure and maps each result row
 * to a CollectorItemsList object. GetItem opens its own connection from the global connection
 * string on each call and returns a newly built list, so it keeps no state between calls.
 */
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using CertAuth.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace CertAuthAdmin.Models
{
    public class CollectorItemsDA
    {
         public List<CollectorItemsList> tbl { get; set; }  

        /// <summary>
        /// Returns every row the procedure yields for the given collector ID, in reader order. An
        /// ID with no rows gives an empty list, not null.
        /// </summary>
        public IEnumerable<CollectorItemsList> GetItem(int id)
        {
            string connstr = Globals.connStr ;
            List<CollectorItemsList> lst = new List<CollectorItemsList>();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlCommand cmd = new SqlCommand("Collectors_ItemList_GetByCollectorID", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@CollectorID", id);
                conn.Open();
                SqlDataReader sqlreader = cmd.ExecuteReader();
                while (sqlreader.Read())
                {
                    CollectorItemsList clst1 = new CollectorItemsList();
                    // CollectorID is cast straight to int, so a NULL in that column throws. The
                    // text columns below go through ToString, which turns a NULL (DBNull) into an
                    // empty string instead.
                    clst1.CollectorID = (int)sqlreader["CollectorID"];
                    clst1.CollectorFirstName = sqlreader["CollectorFirstName"].ToString();
                    clst1.CollectorLastName = sqlreader["CollectorLastName"].ToString();
                    clst1.collectorDisplayName = sqlreader["collectorDisplayName"].ToString();
                    clst1.ItemName = sqlreader["ItemName"].ToString();
                    clst1.ItemType = sqlreader["ItemType"].ToString();
                    clst1.ItemTypeDesc = sqlreader["ItemTypeDesc"].ToString();
                    clst1.ItemSubType = sqlreader["ItemSubType"].ToString();
                    clst1.ItemSubTypeDesc = sqlreader["ItemSubTypeDesc"].ToString(); 
                    clst1.Category = sqlreader["Category"].ToString();
                    clst1.CategoryDesc = sqlreader["CategoryDesc"].ToString();
                    clst1.SubCategory = sqlreader["SubCategory"].ToString();
                    clst1.SubCategoryDesc = sqlreader["SubCategoryDesc"].ToString();
                    lst.Add(clst1);
                }
                conn.Close();
            }
            return lst;
        }
    }
}
