/*
 * Lists all lookup table headers through the TableMstr_GetAll_WD stored procedure, opening a fresh
 * connection per call. Each header carries its code, short and long descriptions, status, status
 * description and timestamp.
 */
using CertAuth.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;

namespace CertAuthAdmin.Models
{
    public class TableMstrDA
    {
        public IEnumerable<TableMstr_WD> GetAll_WD()
        {
            string connstr = Globals.connStr;
            List<TableMstr_WD> lst = new List<TableMstr_WD>();
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlCommand cmd = new SqlCommand("TableMstr_GetAll_WD", conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                conn.Open();
                SqlDataReader sqlreader = cmd.ExecuteReader();
                while (sqlreader.Read())
                {
                    TableMstr_WD tblm1 = new TableMstr_WD();
                    // Id and TimeStamp must be non-NULL, since they are cast directly, while the
                    // text columns become empty strings when NULL. Rows come back in reader order,
                    // and no rows gives an empty list.
                    tblm1.Id = (int)sqlreader["Id"];
                    tblm1.TableCode = sqlreader["TableCode"].ToString();
                    tblm1.TableDescShort = sqlreader["TableDescShort"].ToString();
                    tblm1.TableDescLong = sqlreader["TableDescLong"].ToString();
                    tblm1.Status = sqlreader["Status"].ToString();
                    tblm1.StatusDesc = sqlreader["StatusDesc"].ToString();
                    tblm1.TimeStamp = (DateTime)sqlreader["TimeStamp"];
                    lst.Add(tblm1);
                }
                conn.Close();
            }
            return lst;
        }
    }
}
