/*
 * Serves Items records to a DevExtreme client and lets it add, edit and delete them. Get sends a
 * projected EF query to DataSourceLoader, which applies the client's filtering, sorting and
 * paging. GetAll_WD does not use the EF context: it runs a stored procedure over ADO.NET and maps
 * each row into an Items_WD, which also carries vendor name, tag UID and status description. Post
 * and Put take a JSON string of field values, copy the keys that are present onto an entity
 * through PopulateModel, validate it and save. Put and Delete answer 409 when no row has the given
 * key, and validation failures come back as one message built by GetFullErrorMessage.
 */
using System;


using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Azure.Storage.Blob;


using DevExtreme.AspNet.Mvc;
using DevExtreme.AspNet.Data;

using CertAuth.Data;
using CertAuth.Domain;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using System.Net.Http;

namespace CertAuthAdmin.Controllers
{
    /// <summary>
    /// The action name is part of the path, so for example GetAll_WD is reached at
    /// api/Items/GetAll_WD.
    /// </summary>
    [Route("api/[controller]/[action]")]
    public class ItemsController : Controller
    {
        /// <summary>
        /// Supplied by dependency injection; Get, Post, Put and Delete all work through this
        /// context.
        /// </summary>
        private CertAuthContext _context;
        public List<CertAuth.Domain.Items_WD> tbl { get; set; }

        public ItemsController(CertAuthContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<IActionResult> Get(DataSourceLoadOptions loadOptions)
        {
            // The projection is left as an unexecuted query so DataSourceLoader can fold the
            // client's filter, sort and paging into the SQL, and only these columns are selected.
            var items = _context.Items.Select(i => new {
                i.Id,
                i.Category,
                i.Team,
                i.League,
                i.Entity,
                i.Description,
                i.InitialVendorKey,
                i.InitialDate,
                i.ItemName,
                i.ItemSubType,
                i.ItemType,
                i.RFIDKey,
                i.Status,
                i.SubCategory,
                i.TimeStamp
            });

            // The loader result holds the data page and, when the client asks for them, totals or
            // summaries; Json serializes the whole object.
            var result = await DataSourceLoader.LoadAsync(items, loadOptions);
            return Json(result);
        }

        [HttpGet]
        public IEnumerable<Items_WD> GetAll_WD()
        {
            // The connection string comes from Globals rather than from the EF context, so this
            // method can point at a different database.
            var connStr = Globals.connStr;
            var list = new List<CertAuth.Domain.Items_WD>();
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                // Every column name read below must appear in this procedure's result set, or the
                // reader indexer throws.
                SqlCommand cmd = new SqlCommand("Items_GetAllWD", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                conn.Open();
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    CertAuth.Domain.Items_WD tbl = new CertAuth.Domain.Items_WD();
                    // Direct casts such as this one, InitialDate and TimeStamp throw
                    // InvalidCastException if the column holds NULL, so these columns must be
                    // non-null.
                    tbl.Id = (int)rdr["Id"];
                    tbl.ItemType = rdr["ItemType"].ToString();
                    tbl.ItemSubType = rdr["ItemSubType"].ToString();
                    tbl.Category = rdr["Category"].ToString();
                    tbl.SubCategory = rdr["SubCategory"].ToString();
                    tbl.League = rdr["League"].ToString();
                    tbl.Team = rdr["Team"].ToString();
                    tbl.Entity = rdr["Entity"].ToString();
                    tbl.ItemName = rdr["ItemName"].ToString();
                    tbl.Description = rdr["Description"].ToString();
                    tbl.InitialDate = (DateTime)rdr["InitialDate"];
                    // DBNull.ToString() returns an empty string, so this test stands in for a null
                    // check: a NULL vendor key gives "" and the property becomes 0, while 7 gives
                    // "7" and the cast reads 7.
                    string initialVendorKey = rdr["InitialVendorKey"].ToString();
                    if (initialVendorKey != "")
                    {
                        tbl.InitialVendorKey = (int)rdr["InitialVendorKey"];
                    } else
                    {
                        tbl.InitialVendorKey = 0;
                    }
                    string rfidKey = rdr["RFIDKey"].ToString();
                    if (rfidKey != "")
                    {
                        tbl.RFIDKey = (int)rdr["RFIDKey"];
                    }
                    else
                    {
                        tbl.RFIDKey = 0;
                    }
                    // String columns are read with ToString, so NULL becomes an empty string
                    // instead of null.
                    tbl.InitialVendorName = rdr["InitialVendorName"].ToString();
                    tbl.TagUID = rdr["TagUID"].ToString();
                    tbl.Status = rdr["Status"].ToString();
                    tbl.StatusDesc = rdr["StatusDesc"].ToString();
                    tbl.TimeStamp = (DateTime)rdr["TimeStamp"];
                    list.Add(tbl);
                }
                // The using block would close the connection anyway; closing here just ends it
                // before the list is returned.
                conn.Close();
            }
            return list;
        }


        /// <summary>
        /// The client posts a JSON object string such as {"ItemName":"Cap","RFIDKey":12};
        /// properties it leaves out keep the defaults of a new Items.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Post(string values)
        {
            var model = new Items();
            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            PopulateModel(model, valuesDict);

            // Runs the data-annotation checks on Items; any failures are collected in ModelState
            // and turned into the 400 response text.
            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            var result = _context.Items.Add(model);
            await _context.SaveChangesAsync();

            // Returns the Id held by the entity after the save, so the client can use it as the
            // new row's key.
            return Json(result.Entity.Id);
        }

        [HttpPut]
        public async Task<IActionResult> Put(int key, string values)
        {
            var model = await _context.Items.FirstOrDefaultAsync(item => item.Id == key);
            if (model == null)
                return StatusCode(409, "Items not found");

            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            // This is a partial update: only keys present in values overwrite fields on the loaded
            // entity, and Id is copied too if sent.
            PopulateModel(model, valuesDict);

            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            // Update marks every property as modified, so all columns are written, not only the
            // ones the client changed.
            _context.Items.Update(model);
            await _context.SaveChangesAsync();

            return Ok();
        }

        [HttpDelete]
        public async Task<IActionResult> Delete(int key)
        {
            var model = await _context.Items.FirstOrDefaultAsync(item => item.Id == key);

            // A missing key answers 409 with a text message, the same as in Put.
            if (model == null)
                return StatusCode(409, "Items not found");

            _context.Items.Remove(model);
            await _context.SaveChangesAsync();

            return Ok();
        }

        /// <summary>
        /// Each property is set only when its exact name, taken through nameof, is a key in values.
        /// Convert turns a JSON null into a default: RFIDKey null gives 0, a string null gives "",
        /// and a date null gives DateTime.MinValue. A value that cannot be converted throws.
        /// </summary>
        private void PopulateModel(Items model, IDictionary values) {
            var ID = nameof(Items.Id);
            var CATEGORY = nameof(Items.Category);
            var LEAGUE = nameof(Items.League);
            var TEAM = nameof(Items.Team);
            var ENTITY = nameof(Items.Entity);
            var DESCRIPTION = nameof(Items.Description);
            var INITIALVENDORKEY = nameof(Items.InitialVendorKey);
            var INITIALDATE = nameof(Items.InitialDate);
            var ITEMNAME = nameof(Items.ItemName);
            var ITEMSUBTYPE = nameof(Items.ItemSubType);
            var ITEMTYPE = nameof(Items.ItemType);
            var RFIDKEY = nameof(Items.RFIDKey);
            var STATUS = nameof(Items.Status);   
            var SUBCATEGORY = nameof(Items.SubCategory);
            var TIMESTAMP = nameof(Items.TimeStamp);

            if (values.Contains(ID)) {
                model.Id = Convert.ToInt32(values[ID]);
            }

            if(values.Contains(CATEGORY)) {
                model.Category = Convert.ToString(values[CATEGORY]);
            }

            if(values.Contains(LEAGUE)) {
                model.League = Convert.ToString(values[LEAGUE]);
            }

            if(values.Contains(TEAM)) {
                model.Team = Convert.ToString(values[TEAM]);
            }

            if(values.Contains(ENTITY)) {
                model.Entity = Convert.ToString(values[ENTITY]);
            }

            if(values.Contains(DESCRIPTION)) {
                model.Description = Convert.ToString(values[DESCRIPTION]);
            }

            if(values.Contains(INITIALVENDORKEY)) {
                model.InitialVendorKey = Convert.ToInt32(values[INITIALVENDORKEY]);
            }

            if(values.Contains(RFIDKEY)) {
                model.RFIDKey = Convert.ToInt32(values[RFIDKEY]);
            }

            // Date strings are parsed with the current culture's rules.
            if(values.Contains(INITIALDATE)) {
                model.InitialDate = Convert.ToDateTime(values[INITIALDATE]);
            }

            if(values.Contains(ITEMNAME)) {
                model.ItemName = Convert.ToString(values[ITEMNAME]);
            }

            if(values.Contains(ITEMSUBTYPE)) {
                model.ItemSubType = Convert.ToString(values[ITEMSUBTYPE]);
            }

            if(values.Contains(ITEMTYPE)) {
                model.ItemType = Convert.ToString(values[ITEMTYPE]);
            }

            if(values.Contains(STATUS)) {
                model.Status = Convert.ToString(values[STATUS]);
            }

            if(values.Contains(SUBCATEGORY)) {
                model.SubCategory = Convert.ToString(values[SUBCATEGORY]);
            }

            if(values.Contains(TIMESTAMP)) {
                model.TimeStamp = Convert.ToDateTime(values[TIMESTAMP]);
            }

        }

        /// <summary>
        /// Flattens the errors of every ModelState entry into one space-separated string. For
        /// example, "ItemName is required." and "Team too long." become "ItemName is required. Team
        /// too long.", and an empty state gives "".
        /// </summary>
        private string GetFullErrorMessage(ModelStateDictionary modelState) {
            var messages = new List<string>();

            foreach (var entry in modelState) {
                foreach (var error in entry.Value.Errors)
                    messages.Add(error.ErrorMessage);
            }

            return String.Join(" ", messages);
        }
    }
}
