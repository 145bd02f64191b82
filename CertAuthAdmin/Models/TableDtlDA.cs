/*
 * Reads lookup codes for a given table code and status through two stored procedures. It returns
 * them as bare code strings, as full TableDtl records, as records with a status description, or as
 * dropdown options. Each query opens its own connection from the global connection string.
 * GetSlctItms is the only method that writes instance state: it overwrites tblDtl and Sli on every
 * call, so concurrent calls on one instance replace each other's lists.
 */
using CertAuth.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;

namespace CertAuthAdmin.Models
{
    public class TableDtlDA
    {
        public List<TableDtl> tblDtl { get; set; }

        private List<SelectListItem> Sli { get; set; }

        /// <summary>
        /// Uses the same procedure as GetRecrdByTableCode but keeps only DetailCode, giving the
        /// codes in reader order. TblCd and Stat are passed to the procedure unchanged, so the
        /// procedure decides how the status filter matches.
        /// </summary>
        public List<string> GetByTableCode(string TblCd, string Stat)
        {
            string connstr = Globals.connStr;

            List<string> lst = new List<string>(); 
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlCommand cmd = new SqlCommand("TableDtl_GetByTableCode", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TableCode", TblCd);
                cmd.Parameters.AddWithValue("@Status", Stat);
                conn.Open();
                SqlDataReader sqlreader = cmd.ExecuteReader();                 
                while (sqlreader.Read())
                {
                    lst.Add(sqlreader["DetailCode"].ToString());
                }
 
                conn.Close();
            }
            return lst;
        }


        /// <summary>
        /// Maps every returned column into a TableDtl. Id and TimeStamp are direct casts and throw
        /// on NULL, while the text columns map NULL to an empty string.
        /// </summary>
        public List<TableDtl> GetRecrdByTableCode(string TblCd, string Stat)
        {
            string connstr = Globals.connStr;

            List<TableDtl> lst = new List<TableDtl>();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlCommand cmd = new SqlCommand("TableDtl_GetByTableCode", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TableCode", TblCd);
                cmd.Parameters.AddWithValue("@Status", Stat);
                conn.Open();
                SqlDataReader sqlreader = cmd.ExecuteReader();
                while (sqlreader.Read())
                {
                    TableDtl tblDtl = new TableDtl();
                    tblDtl .Id = (int)sqlreader["Id"];
                    tblDtl.TableCode = sqlreader["TableCode"].ToString();
                    tblDtl.DetailCode = sqlreader["DetailCode"].ToString();
                    tblDtl.CodeDescShort = sqlreader["CodeDescShort"].ToString();
                    tblDtl.CodeDescLong = sqlreader["CodeDescLong"].ToString();
                    tblDtl.Status = sqlreader["Status"].ToString();
                    tblDtl.TimeStamp = (DateTime)sqlreader["TimeStamp"];
                    lst.Add(tblDtl);
                    tblDtl = null;
                }

                conn.Close();
            }
            return lst;
        }

        public List<TableDtl_WD> GetRecrdByTableCodeWD(string TblCd, string Stat)
        {
            string connstr = Globals.connStr;

            List<TableDtl_WD> lst = new List<TableDtl_WD>();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // The _WD procedure supplies an extra StatusDesc column, which this variant stores
                // in TableDtl_WD instead of TableDtl.
                SqlCommand cmd = new SqlCommand("TableDtl_GetByTableCode_WD", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TableCode", TblCd);
                cmd.Parameters.AddWithValue("@Status", Stat);
                conn.Open();
                SqlDataReader sqlreader = cmd.ExecuteReader();
                while (sqlreader.Read())
                {
                    TableDtl_WD tblDtl = new TableDtl_WD();
                    tblDtl.Id = (int)sqlreader["Id"];
                    tblDtl.TableCode = sqlreader["TableCode"].ToString();
                    tblDtl.DetailCode = sqlreader["DetailCode"].ToString();
                    tblDtl.CodeDescShort = sqlreader["CodeDescShort"].ToString();
                    tblDtl.CodeDescLong = sqlreader["CodeDescLong"].ToString();
                    tblDtl.Status = sqlreader["Status"].ToString();
                    tblDtl.StatusDesc = sqlreader["StatusDesc"].ToString();
                    tblDtl.TimeStamp = (DateTime)sqlreader["TimeStamp"];
                    lst.Add(tblDtl);
                    tblDtl = null;
                }

                conn.Close();
            }
            return lst;
        }

        /// <summary>
        /// Builds options with DetailCode as value and the short description as text. An option is
        /// selected only when setSelect is true and SelectVal equals its DetailCode by exact,
        /// case-sensitive comparison. blnSelect is reset after each item, so the flag never carries
        /// over to the next one. Example: codes A and B with SelectVal "B" and setSelect true give
        /// A unselected and B selected; with setSelect false, neither is selected.
        /// </summary>
        public List<SelectListItem> GetSlctItms(string TblType, string Stat, bool setSelect,string SelectVal)
        {
            tblDtl = GetRecrdByTableCode(TblType, Stat);
            bool blnSelect = false;
            Sli = new List<SelectListItem>();
            foreach (var ss1 in tblDtl)
            {
                if (setSelect)
                {
                    if (SelectVal == ss1.DetailCode)
                    {
                        blnSelect = true;
                    }
                }

                Sli.Add(new SelectListItem { Value = ss1.DetailCode, Text = ss1.CodeDescShort, Selected = blnSelect });

                blnSelect = false;
            }
            return Sli;
        }


    }
}
