/*
 * Serves collector records over HTTP for an admin UI. Get builds an ordered Entity Framework query
 * and lets the DevExtreme loader apply the client's paging, filtering and sorting to it. GetAll
 * and GetItem skip the context and read stored procedures through a raw SqlConnection. Post and
 * Put parse a JSON string of field values, copy the matching keys onto a Collectors entity through
 * PopulateModel, validate it, then save. Delete removes a row by key. Post, Put and Delete share
 * the injected context and report validation failures or a missing row as plain-text error
 * responses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CertAuth.Data;
using CertAuth.Domain;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace CertAuthAdmin.Controllers
{
    /// <summary>
    /// Action names become URL segments, for example api/Collectors/GetAll or
    /// api/Collectors/GetItem?id=5.
    /// </summary>
    [Route("api/[controller]/[action]")]
    
    public class CollectorsController : Controller
    {
        /// <summary>
        /// Injected context used by Get, Post, Put and Delete; GetAll and GetItem do not touch it.
        /// </summary>
        private CertAuthContext _context;

        /// <summary>
        /// Set only by GetItem, holding the last list it built on this controller instance.
        /// </summary>
        public IEnumerable<CertAuth.Domain.CollectorItemsList> theList;
        
        public CollectorsController(CertAuthContext context)
        {
            _context = context;
        }
        
        [HttpGet]
        public async Task<IActionResult> Get(DataSourceLoadOptions loadOptions)
        {
            // The query stays an unexecuted IQueryable, so the loader can add filters, sorting and
            // skip/take to the SQL. OrderBy Id gives paging a stable order when the client sends
            // no sort.
            var data = _context.Collectors.OrderBy(i => i.Id).Select(i => new {
                i.Id,
                i.CollectorFirstName,
                i.CollectorLastName,
                i.CollectorAddress1,
                i.CollectorAddress2,
                i.CollectorCity,
                i.CollectorPostalCode,
                i.CollectorProvince,
                i.CollectorCountry,
                i.EmailAddress,
                i.CollectorPhone,
                i.CollectorCellPhone,
                i.DisplayName,
                i.DisplayEmail,
                i.Status,
                i.TimeStamp,
                i.collectorDisplayName
            });
            // LoadAsync runs the composed query with the load options and returns the rows plus
            // any totals the client asked for.
            return Json(await DataSourceLoader.LoadAsync(data, loadOptions));
        }

        [HttpGet]
        public IEnumerable<CertAuth.Domain.CollectorsLst> GetAll()
        {
            // Connection string comes from Globals, not from the EF context, so both paths must
            // point at the same database.
            var conn = Globals.connStr;
            var list = new List<CertAuth.Domain.CollectorsLst>();
            
            using (var connection = new SqlConnection(conn))
            {
                // The procedure takes no parameters and must return every column read below; a
                // missing column makes the reader indexer throw.
                var command = new SqlCommand("Collectors_GetAll", connection);
                command.CommandType = CommandType.StoredProcedure;
            
                connection.Open ();
                var reader = command.ExecuteReader ();

                while (reader.Read())
                {
                    CertAuth.Domain.CollectorsLst collectors = new CertAuth.Domain.CollectorsLst();
                    
                    // Direct casts throw InvalidCastException when the column is DBNull, so a null
                    // Id, DisplayName, DisplayEmail or TimeStamp fails the whole request. ToString
                    // on DBNull yields an empty string, so null text columns become "".
                    collectors.Id = (int)reader["Id"];
                    collectors.UserKey = reader["UserKey"].ToString();
                    collectors.CollectorFirstName = reader["CollectorFirstName"].ToString();
                    collectors.CollectorLastName = reader["CollectorLastName"].ToString();
                    collectors.CollectorAddress1 = reader["CollectorAddress1"].ToString();
                    collectors.CollectorAddress2 = reader["CollectorAddress2"].ToString();
                    collectors.CollectorCity = reader["CollectorCity"].ToString();
                    collectors.CollectorProvince = reader["CollectorProvince"].ToString();
                    collectors.CollectorCountry = reader["CollectorCountry"].ToString();
                    collectors.CollectorPostalCode = reader["CollectorPostalCode"].ToString();
                    collectors.EmailAddress = reader["EmailAddress"].ToString();
                    collectors.CollectorPhone = reader["CollectorPhone"].ToString();
                    collectors.CollectorCellPhone = reader["CollectorCellPhone"].ToString();
                    // DisplayName and DisplayEmail are read as bit columns; here they are flags,
                    // unlike the text field collectorDisplayName.
                    collectors.DisplayName = (bool)reader["DisplayName"];
                    collectors.DisplayEmail = (bool)reader["DisplayEmail"];
                    collectors.Status = reader["Status"].ToString();
                    collectors.TimeStamp = (DateTime)reader["TimeStamp"];
                    collectors.collectorDisplayName = reader["collectorDisplayName"].ToString();
                    list.Add(collectors);
                }
                // The using block also disposes the connection, so it is released even if reading
                // throws before this call.
                connection.Close ();
            }
            return list;
        }

        [HttpGet]
        public IEnumerable<CertAuth.Domain.CollectorItemsList> GetItem(int id)
        {
            var conn = Globals.connStr;
            var list = new List<CertAuth.Domain.CollectorItemsList>();
            
            using (var connection = new SqlConnection(conn))
            {
                // Returns one row per item owned by the collector, with the collector's name
                // fields repeated on each row.
                var command = new SqlCommand("Collectors_ItemList_GetByCollectorID", connection);
                command.CommandType = CommandType.StoredProcedure;
                // AddWithValue infers an int SQL parameter from id. The id is bound as a
                // parameter, not spliced into the command text.
                command.Parameters.AddWithValue("@CollectorID", id);
            
                connection.Open ();
                var reader = command.ExecuteReader ();

                // A collector with no items leaves the loop unrun, and an empty list is returned
                // rather than an error.
                while (reader.Read())
                {
                    CertAuth.Domain.CollectorItemsList collectorItem = new CertAuth.Domain.CollectorItemsList();
                    
                    collectorItem.CollectorID = (int)reader["CollectorID"];
                    collectorItem.CollectorFirstName = reader["CollectorFirstName"].ToString();
                    collectorItem.CollectorLastName = reader["CollectorLastName"].ToString();
                    collectorItem.collectorDisplayName = reader["collectorDisplayName"].ToString();
                    collectorItem.ItemName = reader["ItemName"].ToString();
                    collectorItem.ItemType = reader["ItemType"].ToString();
                    collectorItem.ItemTypeDesc = reader["ItemTypeDesc"].ToString();
                    collectorItem.ItemSubType = reader["ItemSubType"].ToString();
                    collectorItem.ItemSubTypeDesc = reader["ItemSubTypeDesc"].ToString();
                    collectorItem.Category = reader["Category"].ToString();
                    collectorItem.CategoryDesc = reader["CategoryDesc"].ToString();
                    collectorItem.SubCategory = reader["SubCategory"].ToString();
                    collectorItem.SubCategoryDesc = reader["SubCategoryDesc"].ToString();
                   
                    list.Add(collectorItem);
                }
                connection.Close ();
            }
            theList = list;
            return theList;
        }

        [HttpPost]
        public async Task<IActionResult> Post(string values)
        {
            var model = new CertAuth.Domain.Collectors();
            // values is a JSON object string of field names to new values, for example
            // {"CollectorCity":"Oslo","DisplayName":true}. A null string makes JsonConvert throw
            // before any model work.
            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            PopulateModel(model, valuesDict);

            // On failure nothing is added or saved; every validation message is returned in one
            // 400 body.
            if(!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            // Add only marks the entity for insert; the INSERT runs in SaveChangesAsync. Id is
            // read after the save, so a key the database assigns on insert is included in the
            // reply.
            var result = _context.Collectors.Add(model);
            await _context.SaveChangesAsync();

            return Json(result.Entity.Id);
        }

        [HttpPut]
        public async Task<IActionResult> Put(int key, string values)
        {
            // The loaded entity is tracked, so changes PopulateModel makes are detected and
            // written by SaveChangesAsync without an explicit Update call.
            var model = await _context.Collectors.FirstOrDefaultAsync(item => item.Id == key);
            // A missing key is answered with 409 and a text message, not 404; Delete does the
            // same.
            if(model == null)
                return StatusCode(409, "Collectors not found");

            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            // Only keys present in values change, so Put acts as a partial update and leaves other
            // columns as they were.
            PopulateModel(model, valuesDict);

            // Validation covers the merged entity, so fields not sent must already be valid.
            if(!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            await _context.SaveChangesAsync();
            return Ok();
        }

        [HttpDelete]
        public async Task<IActionResult> Delete(int key)
        {
            var model = await _context.Collectors.FirstOrDefaultAsync(item => item.Id == key);

            if (model == null)
                return StatusCode(409, "Collectors not found");

            // Remove only marks the row; the DELETE runs in SaveChangesAsync.
            _context.Collectors.Remove(model);
            await _context.SaveChangesAsync();

            return Ok();
        }


        /// <summary>
        /// Keys must match the property names exactly as nameof gives them, including the
        /// lower-case collectorDisplayName; other keys are ignored. Example:
        /// {"CollectorCity":"Oslo","DisplayName":true} sets only CollectorCity and DisplayName and
        /// leaves every other property untouched.
        /// </summary>
        private void PopulateModel(Collectors model, IDictionary values) {
            string ID = nameof(Collectors.Id);
            string COLLECTORFIRSTNAME = nameof(Collectors.CollectorFirstName);
            string COLLECTORLASTNAME = nameof(Collectors.CollectorLastName);
            string COLLECTORADDRESS1 = nameof(Collectors.CollectorAddress1);
            string COLLECTORADDRESS2 = nameof(Collectors.CollectorAddress2);
            string COLLECTORCITY = nameof(Collectors.CollectorCity);
            string COLLECTORPOSTALCODE = nameof(Collectors.CollectorPostalCode);
            string COLLECTORPROVINCE = nameof(Collectors.CollectorProvince);
            string COLLECTORCOUNTRY = nameof(Collectors.CollectorCountry);
            string EMAILADDRESS = nameof(Collectors.EmailAddress);
            string COLLECTORPHONE = nameof(Collectors.CollectorPhone);
            string COLLECTORCELLPHONE = nameof(Collectors.CollectorCellPhone);
            string DISPLAYNAME = nameof(Collectors.DisplayName);
            string DISPLAYEMAIL = nameof(Collectors.DisplayEmail);
            string STATUS = nameof(Collectors.Status);
            string TIMESTAMP = nameof(Collectors.TimeStamp);
            string COLLECTORDISPLAYNAME = nameof(Collectors.collectorDisplayName);
            // Id is copied when sent, so a body carrying Id also sets the entity's key.
            if(values.Contains(ID)) {
                model.Id = Convert.ToInt32(values[ID]);
            }

            if(values.Contains(COLLECTORFIRSTNAME)) {
                model.CollectorFirstName = Convert.ToString(values[COLLECTORFIRSTNAME]);
            }

            if(values.Contains(COLLECTORLASTNAME)) {
                model.CollectorLastName = Convert.ToString(values[COLLECTORLASTNAME]);
            }

            if(values.Contains(COLLECTORADDRESS1)) {
                model.CollectorAddress1 = Convert.ToString(values[COLLECTORADDRESS1]);
            }

            if(values.Contains(COLLECTORADDRESS2)) {
                model.CollectorAddress2 = Convert.ToString(values[COLLECTORADDRESS2]);
            }

            if(values.Contains(COLLECTORCITY)) {
                model.CollectorCity = Convert.ToString(values[COLLECTORCITY]);
            }

            if(values.Contains(COLLECTORPOSTALCODE)) {
                model.CollectorPostalCode = Convert.ToString(values[COLLECTORPOSTALCODE]);
            }

            if(values.Contains(COLLECTORPROVINCE)) {
                model.CollectorProvince = Convert.ToString(values[COLLECTORPROVINCE]);
            }

            if(values.Contains(COLLECTORCOUNTRY)) {
                model.CollectorCountry = Convert.ToString(values[COLLECTORCOUNTRY]);
            }

            if(values.Contains(EMAILADDRESS)) {
                model.EmailAddress = Convert.ToString(values[EMAILADDRESS]);
            }

            if(values.Contains(COLLECTORPHONE)) {
                model.CollectorPhone = Convert.ToString(values[COLLECTORPHONE]);
            }

            if(values.Contains(COLLECTORCELLPHONE)) {
                model.CollectorCellPhone = Convert.ToString(values[COLLECTORCELLPHONE]);
            }

            if(values.Contains(DISPLAYNAME)) {
                // Convert.ToBoolean accepts booleans and the strings "true"/"false" in any case;
                // other text throws FormatException, which escapes as an unhandled error rather
                // than a 400.
                model.DisplayName = Convert.ToBoolean(values[DISPLAYNAME]);
            }

            if(values.Contains(DISPLAYEMAIL)) {
                model.DisplayEmail = Convert.ToBoolean(values[DISPLAYEMAIL]);
            }

            if(values.Contains(STATUS)) {
                model.Status = Convert.ToString(values[STATUS]);
            }

            if(values.Contains(TIMESTAMP)) {
                // String timestamps are parsed with the current culture, so the same text can give
                // different dates on servers with different culture settings.
                model.TimeStamp = Convert.ToDateTime(values[TIMESTAMP]);
            }

            if(values.Contains(COLLECTORDISPLAYNAME)) {
                model.collectorDisplayName = Convert.ToString(values[COLLECTORDISPLAYNAME]);
            }

        }

        /// <summary>
        /// Flattens errors from every model-state entry into one space-separated string, for
        /// example "First name required." and "Email invalid." become "First name required. Email
        /// invalid."; with no errors it returns an empty string.
        /// </summary>
        private string GetFullErrorMessage(ModelStateDictionary modelState) {
            var messages = new List<string>();

            foreach(var entry in modelState) {
                foreach(var error in entry.Value.Errors)
                    messages.Add(error.ErrorMessage);
            }

            return String.Join(" ", messages);
        }
    }
}
