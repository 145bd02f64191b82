using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using CertAuth.Domain.Model;

namespace CertAuthAdmin
{
    public class ItemsEditModel : PageModel
    {
        private readonly CertAuth.Domain.Model.AppDbContext _context;

        public ItemsEditModel(CertAuth.Domain.Model.AppDbContext context)
        {
            _context = context;
        }

        [BindProperty]
        public Item? Item { get; set; }

        [BindProperty]
        public string? FormAction { get; set; }

        public async Task<IActionResult> OnGetAsync(string? id)
        {
            if (id == null)
            {
                // With no id, the page opens blank for creating an item.
                Item = new Item { ItemType = string.Empty, ItemCode = string.Empty };
                return Page();
            }

            Item = await _context.Items.FindAsync(id);

            if (Item == null)
            {
                return NotFound();
            }
            return Page();
        }

        public async Task<IActionResult> OnPostAsync()
        {
            // Cancel is checked before validation so that a form with invalid fields can still be
            // left.
            if (FormAction == "Cancel")
            {
                return RedirectToPage("./ItemsList");
            }
            else if (!ModelState.IsValid)
            {
                ModelState.AddModelError("", "Invalid format in one or more fields");
                return Page();
            }
            else if (FormAction == "Create")
            {
                // Key values go in the order the model defines its composite key: type, then code.
                var identicItem = await _context.Items.FindAsync(Item?.ItemType ?? string.Empty, Item?.ItemCode ?? string.Empty);
                if (identicItem != null)
                {
                    ModelState.AddModelError("", "Item already exists");
                }
                else
                {
                    _context.Items.Add(Item!);
                    await _context.SaveChangesAsync();
                }
            }
            else if (FormAction == "Delete")
            {
                // Deleting an item that no longer exists does nothing and still redirects.
                Item? toRemove = await _context.Items.FindAsync(Item?.ItemType ?? string.Empty, Item?.ItemCode ?? string.Empty);

                if (toRemove != null)
                {
                    _context.Items.Remove(toRemove);
                    await _context.SaveChangesAsync();
                }
            }
            else if (FormAction == "Modify")
            {
                // Modify refuses any item whose type or code is "---", before the database is
                // looked up.
                if (Item!.ItemType == "---" || Item.ItemCode == "---")
                {
                    ModelState.AddModelError("", "Item identification cannot be modified");
                    return Page();
                }

                Item? oldItem = await _context.Items.FindAsync(Item?.ItemType ?? string.Empty, Item?.ItemCode ?? string.Empty);

                if (oldItem == null)
                {
                    ModelState.AddModelError("", "Not existing item");
                    return Page();
                }

                // The lookup used these same values, so this only fails when the store matched a
                // key that differs as a string.
                if (oldItem!.ItemType != Item!.ItemType || oldItem!.ItemCode != Item.ItemCode)
                {
                    ModelState.AddModelError("", "Item identification cannot be modified");
                    return Page();
                }

                _context.Attach(Item).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                try
                {
                    await _context.SaveChangesAsync();
                }
                catch (Exception)
                {
                    ModelState.AddModelError("", "Unexpected error in data save");
                }
            }

            // This reloads the page by GET, so errors added to the model state above are not
            // shown.
            return RedirectToPage();
        }
    }
}
