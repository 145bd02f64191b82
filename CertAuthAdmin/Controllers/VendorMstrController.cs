/*
 * Serves vendor master records over HTTP for a grid-style client, with reads, inserts, updates and
 * deletes. Get hands an Entity Framework query to DevExtreme's DataSourceLoader, which applies the
 * client's load options to it, while GetAll_WD bypasses the context and reads a stored procedure
 * that also returns description columns. Post and Put both parse a JSON string of field values
 * into a dictionary and copy it onto the entity through PopulateModel. They then validate the
 * entity and save it, reporting validation failures as one string built by GetFullErrorMessage.
 * Put and Delete look rows up by the integer Id and answer 409 when no row matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using DevExtreme.AspNet.Mvc;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using CertAuth.Data;
using CertAuth.Domain;
using Microsoft.EntityFrameworkCore;
using DevExtreme.AspNet.Data;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;


namespace CertAuthAdmin.Controllers
{
    /// <summary>
    /// The [controller] token drops the Controller suffix, so actions resolve as
    /// api/VendorMstr/{action}, for example api/VendorMstr/GetAll_WD.
    /// </summary>
    [Route("api/[controller]/[action]")]
    public class VendorMstrController : Controller
    {
        /// <summary>
        /// Shared by every action; Post, Put and Delete each call SaveChangesAsync on it to persist
        /// their one change.
        /// </summary>
        private CertAuthContext _context;

        /// <summary>
        /// GetAll_WD declares its own local list with this same name and returns that, so nothing
        /// shown here assigns this property.
        /// </summary>
        public List<VendorMstr_WD> tbl { get; set; }

        public VendorMstrController(CertAuthContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<IActionResult> Get(DataSourceLoadOptions loadOptions)
        {
            // The projection keeps the query an IQueryable, so the loader's filtering, sorting and
            // paging are composed onto it before it runs, and only the listed columns are
            // selected.
            var results = await DataSourceLoader.LoadAsync(_context.VendorMstr.Select(i => new {
                i.Id,
                i.VendorId,
                i.VendorNbr,
                i.VendorName,
                i.VendorAddress1,
                i.VendorAddress2,
                i.VendorCity,
                i.VendorState_Province,
                i.VendorCountry,
                i.VendorPostalCode,
                i.VendorPhone1,
                i.VendorPhone2,
                i.VendorPhoneType1,
                i.VendorPhoneType2,
                i.VendorFax,
                i.VendorContact,
                i.CreditLimit,
                i.CreditRating,
                i.Status,
                i.Comments,
                i.TimeStamp
            }), loadOptions);
            return Json(results);
        }

        [HttpGet]
        public IEnumerable<VendorMstr_WD> GetAll_WD()
        {
            // Opens its own connection from Globals.connStr instead of going through _context, so
            // this read never touches the context's tracking.
            string connectionstring = Globals.connStr;
            List<VendorMstr_WD> tbl = new List<VendorMstr_WD>();

            using (SqlConnection conn = new SqlConnection(connectionstring))
            {
                SqlCommand cmd = new SqlCommand("VendorMstr_GetAllWD", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                conn.Open();
                // Every row is mapped by exact column name, so a result set that lacks one of
                // these columns throws as soon as that row is read.
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    VendorMstr_WD tblrecord = new VendorMstr_WD();

                    tblrecord.Id = (int)dr["Id"];
                    // ToString on a DBNull column gives an empty string, so a null VendorId
                    // arrives as "" rather than null.
                    tblrecord.VendorId = dr["VendorId"].ToString();
                    tblrecord.VendorNbr = dr["VendorNbr"].ToString();
                    tblrecord.VendorName = dr["VendorName"].ToString();
                    tblrecord.VendorAddress1 = dr["VendorAddress1"].ToString();
                    tblrecord.VendorAddress2 = dr["VendorAddress2"].ToString();
                    tblrecord.VendorCity = dr["VendorCity"].ToString();
                    tblrecord.VendorState_Province = dr["VendorState_Province"].ToString();
                    tblrecord.StateDesc = dr["StateDesc"].ToString();
                    tblrecord.VendorCountry = dr["VendorCountry"].ToString();
                    tblrecord.CountryDesc = dr["CountryDesc"].ToString();
                    tblrecord.VendorPostalCode = dr["VendorPostalCode"].ToString();
                    tblrecord.VendorPhone1 = dr["VendorPhone1"].ToString();
                    tblrecord.VendorPhone2 = dr["VendorPhone2"].ToString();
                    tblrecord.VendorPhoneType1 = dr["VendorPhoneType1"].ToString();
                    tblrecord.PhoneType1Desc = dr["PhoneType1Desc"].ToString();
                    tblrecord.VendorPhoneType2 = dr["VendorPhoneType2"].ToString();
                    tblrecord.PhoneType2Desc = dr["PhoneType2Desc"].ToString();
                    tblrecord.VendorFax = dr["VendorFax"].ToString();
                    tblrecord.VendorContact = dr["VendorContact"].ToString();
                    // The direct casts on Id, CreditLimit and TimeStamp throw InvalidCastException
                    // if the procedure returns NULL in any of those columns.
                    tblrecord.CreditLimit = (decimal)dr["CreditLimit"];
                    tblrecord.CreditRating = dr["CreditRating"].ToString();
                    tblrecord.CreditRatingDesc = dr["CreditRatingDesc"].ToString();
                    tblrecord.Status = dr["Status"].ToString();
                    tblrecord.StatusDesc = dr["StatusDesc"].ToString();
                    tblrecord.Comments = dr["Comments"].ToString();
                    tblrecord.TimeStamp = (DateTime)dr["TimeStamp"];

                    tbl.Add(tblrecord);
                }
                conn.Close();
            }
            // The whole result set is held in memory before returning, with no paging, so the
            // response grows with the table.
            return tbl;
        }

        [HttpPost]
        public async Task<IActionResult> Post(string values)
        {
            var model = new VendorMstr();
            // Values is expected to be a JSON object whose keys are VendorMstr property names;
            // keys that match no property are ignored by PopulateModel.
            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);

            PopulateModel(model, valuesDict);
            // TryValidateModel records any failures into ModelState, which GetFullErrorMessage
            // then reads.
            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            var result = _context.VendorMstr.Add(model);
            await _context.SaveChangesAsync();

            // Answers with the saved entity's VendorId string, not its integer Id key.
            return Json(result.Entity.VendorId);
        }

        [HttpPut]
        public async Task<IActionResult> Put(int key, string values)
        {
            // Loads the tracked entity so that SaveChangesAsync later writes only the properties
            // PopulateModel changed.
            var model = await _context.VendorMstr.FirstOrDefaultAsync(item => item.Id == key);
            if(model == null)
                return StatusCode(409, "VendorMstr not found");

            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);

            // Only keys present in the JSON are applied, so a body of {"VendorName":"X"} changes
            // the name and leaves every other column as it was.
            PopulateModel(model, valuesDict);
            if(!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            await _context.SaveChangesAsync();

            return Ok();
        }

        [HttpDelete]
        public async Task<IActionResult> Delete(int key)
        {
            // Same lookup and 409 reply as Put; a missing key never reaches Remove.
            var model = await _context.VendorMstr.FirstOrDefaultAsync(item => item.Id == key);

            if (model == null)
                return StatusCode(409, "VendorMstr not found");

            _context.VendorMstr.Remove(model);
            await _context.SaveChangesAsync();

            return Ok();
        }

        /// <summary>
        /// Each field is copied only when its key is present, which lets Put send partial updates.
        /// A key sent with a JSON null converts to a default instead of being skipped: strings
        /// become "", Id and CreditLimit become 0, and TimeStamp becomes DateTime.MinValue.
        /// </summary>
        private void PopulateModel(VendorMstr model, IDictionary values)
        {
            // The keys come from nameof, so renaming a VendorMstr property changes the JSON key
            // the client must send.
            string ID = nameof(VendorMstr.Id);
            string VENDORID = nameof(VendorMstr.VendorId);
            string VENDORNBR = nameof(VendorMstr.VendorNbr);
            string VENDORNAME = nameof(VendorMstr.VendorName);
            string VENDORADDRESS1 = nameof(VendorMstr.VendorAddress1);
            string VENDORADDRESS2 = nameof(VendorMstr.VendorAddress2);
            string VENDORCITY = nameof(VendorMstr.VendorCity);
            string VENDORSTATE_PROVINCE = nameof(VendorMstr.VendorState_Province);
            string VENDORCOUNTRY = nameof(VendorMstr.VendorCountry);
            string VENDORPOSTALCODE = nameof(VendorMstr.VendorPostalCode);
            string VENDORPHONE1 = nameof(VendorMstr.VendorPhone1);
            string VENDORPHONE2 = nameof(VendorMstr.VendorPhone2);
            string VENDORPHONETYPE1 = nameof(VendorMstr.VendorPhoneType1);
            string VENDORPHONETYPE2 = nameof(VendorMstr.VendorPhoneType2);
            string VENDORFAX = nameof(VendorMstr.VendorFax);
            string VENDORCONTACT = nameof(VendorMstr.VendorContact);
            string CREDITLIMIT = nameof(VendorMstr.CreditLimit);
            string CREDITRATING = nameof(VendorMstr.CreditRating);
            string STATUS = nameof(VendorMstr.Status);
            string COMMENTS = nameof(VendorMstr.Comments);
            string TIMESTAMP = nameof(VendorMstr.TimeStamp);

            // Id is applied like any other key, so a payload that includes it overwrites the
            // model's Id before validation.
            if (values.Contains(ID))
            {
                model.Id = Convert.ToInt32(values[ID]);
            }

            if (values.Contains(VENDORID))
            {
                model.VendorId = Convert.ToString(values[VENDORID]);
            }

            if (values.Contains(VENDORNBR))
            {
                model.VendorNbr = Convert.ToString(values[VENDORNBR]);
            }

            if (values.Contains(VENDORNAME))
            {
                model.VendorName = Convert.ToString(values[VENDORNAME]);
            }

            if (values.Contains(VENDORADDRESS1))
            {
                model.VendorAddress1 = Convert.ToString(values[VENDORADDRESS1]);
            }

            if (values.Contains(VENDORADDRESS2))
            {
                model.VendorAddress2 = Convert.ToString(values[VENDORADDRESS2]);
            }

            if (values.Contains(VENDORCITY))
            {
                model.VendorCity = Convert.ToString(values[VENDORCITY]);
            }

            if (values.Contains(VENDORSTATE_PROVINCE))
            {
                model.VendorState_Province = Convert.ToString(values[VENDORSTATE_PROVINCE]);
            }

            if (values.Contains(VENDORCOUNTRY))
            {
                model.VendorCountry = Convert.ToString(values[VENDORCOUNTRY]);
            }

            if (values.Contains(VENDORPOSTALCODE))
            {
                model.VendorPostalCode = Convert.ToString(values[VENDORPOSTALCODE]);
            }

            if (values.Contains(VENDORPHONE1))
            {
                model.VendorPhone1 = Convert.ToString(values[VENDORPHONE1]);
            }

            if (values.Contains(VENDORPHONE2))
            {
                model.VendorPhone2 = Convert.ToString(values[VENDORPHONE2]);
            }

            if (values.Contains(VENDORPHONETYPE1))
            {
                model.VendorPhoneType1 = Convert.ToString(values[VENDORPHONETYPE1]);
            }

            if (values.Contains(VENDORPHONETYPE2))
            {
                model.VendorPhoneType2 = Convert.ToString(values[VENDORPHONETYPE2]);
            }

            if (values.Contains(VENDORFAX))
            {
                model.VendorFax = Convert.ToString(values[VENDORFAX]);
            }

            if (values.Contains(VENDORCONTACT))
            {
                model.VendorContact = Convert.ToString(values[VENDORCONTACT]);
            }

            if (values.Contains(CREDITLIMIT))
            {
                // InvariantCulture fixes the parsing of string input, so "1500.75" always reads as
                // fifteen hundred and three quarters whatever the server's culture.
                model.CreditLimit = Convert.ToDecimal(values[CREDITLIMIT], System.Globalization.CultureInfo.InvariantCulture);
            }

            if (values.Contains(CREDITRATING))
            {
                model.CreditRating = Convert.ToString(values[CREDITRATING]);
            }

            if (values.Contains(STATUS))
            {
                model.Status = Convert.ToString(values[STATUS]);
            }

            if (values.Contains(COMMENTS))
            {
                model.Comments = Convert.ToString(values[COMMENTS]);
            }

            if (values.Contains(TIMESTAMP))
            {
                // Convert.ToDateTime takes the value as deserialized; a value that is neither a
                // date nor a parsable date string throws here, before validation runs.
                model.TimeStamp = Convert.ToDateTime(values[TIMESTAMP]);
            }
        }

        /// <summary>
        /// Flattens every error under every key into one space-separated line; for example, "Name
        /// is required." and "Too long." become "Name is required. Too long.", and an error-free
        /// state yields "".
        /// </summary>
        private string GetFullErrorMessage(ModelStateDictionary modelState)
        {
            var messages = new List<string>();

            foreach (var entry in modelState)
            {
                foreach (var error in entry.Value.Errors)
                    messages.Add(error.ErrorMessage);
            }

            return String.Join(" ", messages);
        }
    }
}
