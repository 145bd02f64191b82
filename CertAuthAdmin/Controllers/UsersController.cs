/*
 * Exposes user records as a JSON web API for a DevExtreme-style data grid, with every action
 * sharing the injected CertAuthContext. Get projects users to an anonymous shape and lets
 * DataSourceLoader apply the client's paging, sorting and filtering. Post and Put take a JSON
 * object string, turn it into a dictionary, copy only the keys it contains onto a User through
 * PopulateModel, then validate and save. Delete and VerifyUserID look a user up by UserID.
 * Validation failures are flattened into a single text by GetFullErrorMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using CertAuth.Data;
using CertAuth.Domain;
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Mvc;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace CertAuthAdmin.Controllers
{
    /// <summary>
    /// The action token puts the method name in the path, so the routes are api/Users/Get,
    /// api/Users/Put and so on.
    /// </summary>
    [Route("api/[controller]/[action]")]
    public class UsersController : Controller
    {
        private CertAuthContext _context;
        public UsersController(CertAuthContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<IActionResult> Get(DataSourceLoadOptions loadOptions)
        {
            // Passphrase is left out of this projection, so listings never return it. The query
            // stays unexecuted so LoadAsync can apply the load options before it runs.
            var users = _context.Users.Select(i => new
            {
                i.UserID,
                i.LastName,
                i.FirstName,
                i.UserType,
                i.OrganizationID,
                i.TagID,
                i.PhotoBLOB,
                i.EmployeeSecurity,
                i.Status,
                i.TimeStamp
            });

            return Json(await DataSourceLoader.LoadAsync(users, loadOptions));
        }

        [HttpGet]
        public async Task<IActionResult> GetByUserID(DataSourceLoadOptions loadopt, string UID)
        {
            // FromSqlInterpolated sends {UID} as a database parameter rather than splicing it into
            // the SQL text. A list with no rows comes back as an empty array.
            var UserByID = await _context.Users.FromSqlInterpolated($"EXEC dbo.Users_GetByUserID {UID}").ToListAsync();

            return Ok(UserByID);
        }

        [HttpPost]
        public async Task<IActionResult> Post(string values)
        {
            // A new User keeps its default values for every key that is absent from the posted
            // values.
            var model = new User();
            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);
            PopulateModel(model, valuesDict);

            // TryValidateModel checks the populated model against its validation attributes and
            // records each failure in ModelState.
            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            var result = _context.Users.Add(model);
            await _context.SaveChangesAsync();

            // Responds with the key of the entity that was just saved.
            return Json(result.Entity.UserID);
        }

        [HttpPut]
        public async Task<IActionResult> Put(string key, string values)
        {
            var model = await _context.Users.FirstOrDefaultAsync(item => item.UserID == key);

            int affectedRecs = 0;

            if (model == null)
                return StatusCode(409, "User not found");

            var valuesDict = JsonConvert.DeserializeObject<IDictionary>(values);

            // Only the keys that were sent are overwritten, so a partial edit from the grid leaves
            // the other fields unchanged.
            PopulateModel(model, valuesDict);

            if (!TryValidateModel(model))
                return BadRequest(GetFullErrorMessage(ModelState));

            // Update marks every property as modified, so the save writes the whole row.
            _context.Users.Update(model);
            affectedRecs = await _context.SaveChangesAsync();

            return Ok();
        }

        [HttpDelete]
        public async Task<IActionResult> Delete(string key)
        {
            var model = await _context.Users.FirstOrDefaultAsync(item => item.UserID == key);

            if (model == null)
                return StatusCode(409, "User not found");

            _context.Users.Remove(model);
            await _context.SaveChangesAsync();

            return Ok();
        }

        [HttpGet]
        public async Task<IActionResult> VerifyUserID(string UserID)
        {
            var _user = await _context.Users.FirstOrDefaultAsync(u => u.UserID == UserID);

            if (_user == null)
            {
                // Responds with a message string when no user matches and with JSON true when one
                // does.
                return Json($"User {UserID} does not exist.");
            }
            return Json(true);
        }

        private void PopulateModel(CertAuth.Domain.User model, IDictionary values)
        {
            // nameof keeps these dictionary keys identical to the property names, so a renamed
            // property changes the key it expects.
            string UserID = nameof(CertAuth.Domain.User.UserID);
            string LastName = nameof(CertAuth.Domain.User.LastName);
            string FirstName = nameof(CertAuth.Domain.User.FirstName);
            string UserType = nameof(CertAuth.Domain.User.UserType);
            string OrganizationID = nameof(CertAuth.Domain.User.OrganizationID);
            string TagID = nameof(CertAuth.Domain.User.TagID);
            string PhotoBLOB = nameof(CertAuth.Domain.User.PhotoBLOB);
            string EmployeeSecurity = nameof(CertAuth.Domain.User.EmployeeSecurity);
            string Passphrase = nameof(CertAuth.Domain.User.Passphrase);
            string Status = nameof(CertAuth.Domain.User.Status);
            string TimeStamp = nameof(CertAuth.Domain.User.TimeStamp);

            if (values.Contains(UserID))
            {
                // Convert.ToString turns a JSON null into an empty string. For example,
                // {"LastName": null} sets LastName to "" rather than null.
                model.UserID = Convert.ToString(values[UserID]);
            }

            if (values.Contains(LastName))
            {
                model.LastName = Convert.ToString(values[LastName]);
            }

            if (values.Contains(FirstName))
            {
                model.FirstName = Convert.ToString(values[FirstName]);
            }

            if (values.Contains(UserType))
            {
                model.UserType = Convert.ToString(values[UserType]);
            }

            if (values.Contains(OrganizationID))
            {
                model.OrganizationID = Convert.ToString(values[OrganizationID]);
            }

            if (values.Contains(TagID))
            {
                model.TagID = Convert.ToString(values[TagID]);
            }

            if (values.Contains(PhotoBLOB))
            {
                model.PhotoBLOB = Convert.ToString(values[PhotoBLOB]);
            }

            if (values.Contains(EmployeeSecurity))
            {
                model.EmployeeSecurity = Convert.ToString(values[EmployeeSecurity]);
            }

            if (values.Contains(Passphrase))
            {
                model.Passphrase = Convert.ToString(values[Passphrase]);
            }

            if (values.Contains(Status))
            {
                model.Status = Convert.ToString(values[Status]);
            }

            if (values.Contains(TimeStamp))
            {
                // A null value gives DateTime.MinValue. Text that is not a date makes
                // Convert.ToDateTime throw, and that exception is not caught here.
                model.TimeStamp = Convert.ToDateTime(values[TimeStamp]);
            }
        }

        private string GetFullErrorMessage(ModelStateDictionary modelState)
        {
            var messages = new List<string>();

            foreach (var entry in modelState)
            {
                foreach (var error in entry.Value.Errors)
                    messages.Add(error.ErrorMessage);
            }

            // Joins the errors of all fields with single spaces. For example, errors "A" and "B"
            // give "A B", and an empty ModelState gives "".
            return String.Join(" ", messages);
        }
    }
}
