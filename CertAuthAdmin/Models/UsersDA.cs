/*
 * Reads and writes user rows in SQL Server through stored procedures, opening a new connection
 * from Globals.connStr on each call. GetAll and GetAll_WD read every returned row into a new list,
 * and GetAll_WD adds description columns next to the codes. GetSlctItms builds dropdown entries on
 * top of GetAll and keeps the intermediate lists in the class's properties. InsertUser and
 * UpdateUser send the same parameter set and report the result of execution as a bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using CertAuth.Domain;
using Microsoft.Data.SqlClient;
using System.Data;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace CertAuthAdmin.Models
{
    public class UsersDA
    {
        /// <summary>
        /// Set by GetSlctItms to the users it loaded; no other method in this class reads it.
        /// </summary>
        public List<User> tbl { get; set; }
        /// <summary>
        /// Dropdown list built by GetSlctItms. A new list is created on each call, so lists
        /// returned earlier are not changed by later calls.
        /// </summary>
        private List<SelectListItem> Sli { get; set; }

        //    =========== Methods ==============

        public IEnumerable<User> GetAll()
        { string connStr = Globals.connStr;
            // Rows keep the order in which Users_GetAll returns them; no sorting happens here.
            List<User> userList = new List<User>();

            using (SqlConnection cnn = new SqlConnection(connStr))
            {
                SqlCommand cmd = new SqlCommand("Users_GetAll", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cnn.Open();
                SqlDataReader dtReader = cmd.ExecuteReader();

                while (dtReader.Read())
                {
                    User usr = new User();
                    // Each column is converted with ToString, so a database NULL (DBNull) becomes
                    // an empty string rather than null, and a missing column name makes the
                    // indexer throw.
                    usr.UserID = dtReader["UserID"].ToString();
                    usr.LastName = dtReader["LastName"].ToString();
                    usr.FirstName = dtReader["FirstName"].ToString();
                    usr.UserType = dtReader["UserType"].ToString();
                    usr.OrganizationID = dtReader["OrganizationID"].ToString();
                    usr.TagID = dtReader["TagID"].ToString();
                    usr.PhotoBLOB = dtReader["PhotoBLOB"].ToString();
                    usr.EmployeeSecurity = dtReader["EmployeeSecurity"].ToString();
                    usr.Passphrase = dtReader["Passphrase"].ToString();
                    usr.Status = dtReader["Status"].ToString();
                    // TimeStamp is cast directly, so a NULL in this column throws
                    // InvalidCastException and ends the whole read.
                    usr.TimeStamp = (DateTime)dtReader["TimeStamp"];

                    userList.Add(usr);
                }
                cnn.Close();
            }
            return userList;
        }

        /// <summary>
        /// Works like GetAll but calls Users_GetAll_WD and fills User_WD, which also carries
        /// UsrTypeDesc, OrgDesc, SecurityDesc and StatusDesc. The procedure must return all fifteen
        /// named columns.
        /// </summary>
        public IEnumerable<User_WD> GetAll_WD()
        {
            string connStr = Globals.connStr;
            List<User_WD> userList = new List<User_WD>();

            using (SqlConnection cnn = new SqlConnection(connStr))
            {
                SqlCommand cmd = new SqlCommand("Users_GetAll_WD", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cnn.Open();
                SqlDataReader dtReader = cmd.ExecuteReader();

                while (dtReader.Read())
                {
                    User_WD usr = new User_WD();
                    usr.UserID = dtReader["UserID"].ToString();
                    usr.LastName = dtReader["LastName"].ToString();
                    usr.FirstName = dtReader["FirstName"].ToString();
                    usr.UserType = dtReader["UserType"].ToString();
                    usr.UsrTypeDesc = dtReader["UsrTypeDesc"].ToString();
                    usr.OrganizationID = dtReader["OrganizationID"].ToString();
                    usr.OrgDesc = dtReader["OrgDesc"].ToString();
                    usr.TagID = dtReader["TagID"].ToString();
                    usr.PhotoBLOB = dtReader["PhotoBLOB"].ToString();
                    usr.EmployeeSecurity = dtReader["EmployeeSecurity"].ToString();
                    usr.SecurityDesc = dtReader["SecurityDesc"].ToString();
                    usr.Passphrase = dtReader["Passphrase"].ToString();
                    usr.Status = dtReader["Status"].ToString();
                    usr.StatusDesc = dtReader["StatusDesc"].ToString();
                    usr.TimeStamp = (DateTime)dtReader["TimeStamp"];

                    userList.Add(usr);
                }
                cnn.Close();
            }
            return userList;
        }

        /// <summary>
        /// Queries the database through GetAll on every call, then maps each user to a
        /// SelectListItem with UserID as value and "Last, First" as text, each part trimmed. For
        /// example, LastName "Smith  " and FirstName " Ann" give "Smith, Ann". No rows yield an
        /// empty list.
        /// </summary>
        public List<SelectListItem> GetSlctItms()
        {
            tbl = GetAll().ToList();
            Sli = new List<SelectListItem>();
            foreach (User item in tbl)
            {
                Sli.Add(new SelectListItem
                {
                    Value = item.UserID,
                    Text = item.LastName.Trim() + ", " + item.FirstName.Trim()
                });
            }
            return Sli;
        }

        /// <summary>
        /// Inserts one user through Users_Insert and returns true only when the command reports
        /// exactly one affected row.
        /// </summary>
        public bool InsertUser(User UsrNew)
        { string connStr = Globals.connStr;
            bool sts_Ok = false;
            int sts = 0;
            using (SqlConnection cnn = new SqlConnection(connStr))
            {
                SqlCommand cmd = new SqlCommand("Users_Insert", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@userID", UsrNew.UserID);
                cmd.Parameters.AddWithValue("@OID", UsrNew.OID);       
                // VendorKey is fixed at 0, and OrganizationID, TagID, PhotoBlob and PassPhrase are
                // sent as empty strings. Whatever the User object holds for those fields is not
                // passed by this call.
                cmd.Parameters.AddWithValue("@VendorKey", 0);
                cmd.Parameters.AddWithValue("@LastName", UsrNew.LastName);
                cmd.Parameters.AddWithValue("@FirstName", UsrNew.FirstName);
                cmd.Parameters.AddWithValue("@UserType", UsrNew.UserType);

                cmd.Parameters.AddWithValue("@OrganizationID", "");
                cmd.Parameters.AddWithValue("@EmployeeSecurity", UsrNew.EmployeeSecurity);
                cmd.Parameters.AddWithValue("@Status", UsrNew.Status);
                cmd.Parameters.AddWithValue("@TimeStamp", UsrNew.TimeStamp);
                cmd.Parameters.AddWithValue("@TagID", "");
                cmd.Parameters.AddWithValue("@PhotoBlob", "");
                cmd.Parameters.AddWithValue("@PassPhrase", "");
                // Open sits outside the try, so a connection failure reaches the caller as an
                // exception instead of returning false.
                cnn.Open();
                try
                {
                    // ExecuteNonQuery returns the affected-row count. If execution throws, sts
                    // keeps its initial 0 and the method returns false.
                    sts = cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    sts_Ok = false;
                }
                cnn.Close();
                // Any count other than 1 means false: 0 rows, 2 rows, or -1 (reported when the
                // procedure suppresses row counts).
                if (sts == 1)
                {
                    sts_Ok = true;
                }
                return sts_Ok;
            }
        }

        /// <summary>
        /// Calls Users_Update with the same parameters and fixed values as InsertUser. It returns
        /// true only when exactly one row is affected, yields false on an execution error, and lets
        /// an Open failure throw.
        /// </summary>
        public bool UpdateUser(User updUser)
        {
            string connStr = Globals.connStr;
            bool isDone = false;
            int sts = 0;
            using (SqlConnection cnn = new SqlConnection(connStr))
            {
                SqlCommand cmd = new SqlCommand("Users_Update", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@userID", updUser.UserID);
                cmd.Parameters.AddWithValue("@OID", updUser.OID);
                cmd.Parameters.AddWithValue("@VendorKey", 0);
                cmd.Parameters.AddWithValue("@LastName", updUser.LastName);
                cmd.Parameters.AddWithValue("@FirstName", updUser.FirstName);
                cmd.Parameters.AddWithValue("@UserType", updUser.UserType);

                cmd.Parameters.AddWithValue("@OrganizationID", "");
                cmd.Parameters.AddWithValue("@EmployeeSecurity", updUser.EmployeeSecurity);
                cmd.Parameters.AddWithValue("@Status", updUser.Status);
                cmd.Parameters.AddWithValue("@TimeStamp", updUser.TimeStamp);
                cmd.Parameters.AddWithValue("@TagID", "");
                cmd.Parameters.AddWithValue("@PhotoBlob", "");
                cmd.Parameters.AddWithValue("@PassPhrase", "");
                cnn.Open();
                try
                {
                    sts = cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    isDone = false;
                }
                cnn.Close();
                if (sts == 1)
                {
                    isDone = true;
                }
                return isDone;
            }
        }
    }
}
