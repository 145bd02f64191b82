/*
 * Builds dropdown option lists from lookup-table rows. It also holds the connection string that
 * Startup copies from configuration into a static property, so code outside dependency injection
 * can read it. GetSlctItms loads the rows for one table code and status through TableDtlDA and
 * maps each row to a SelectListItem. It keeps the fetched rows and the built list on the instance,
 * so each call replaces the previous results.
 */
using System;
using System.Collections.Generic;
using System.Web;
using CertAuth.Domain;
using CertAuthAdmin.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;

namespace CertAuthAdmin
{
    //--------------------------------
    public class Globals
    {
        //--------------------------------
        //  Modules Accessable Variables
        //  Can be called using  
        //      var variable = Globals.variable;
        //  SEE >> Startup for populating variable
        public static string connStr { get; set; }

        //--------------------------------
        private TableDtlDA TDCtrlr;
        public List<TableDtl> tblDtl { get; set; }
        private List<SelectListItem> Sli { get; set; }

        /// <summary>
        /// Each row gives Value from DetailCode and Text from CodeDescShort. An item is marked
        /// Selected only when setSelect is true and its code equals SelectVal; for example, codes
        /// A, B and C with SelectVal "B" mark just B.
        /// </summary>
        public List<SelectListItem> GetSlctItms( string TblType, string Stat,
                           Boolean setSelect, string SelectVal )
        {
            Boolean SelItm = false;

            TDCtrlr = new TableDtlDA();

            tblDtl = TDCtrlr.GetRecrdByTableCode( TblType, Stat );

            Sli = new List<SelectListItem>();

            foreach (TableDtl td in tblDtl)
            {
                if (setSelect && SelectVal == td.DetailCode)
                    SelItm = true;

                Sli.Add(new SelectListItem
                {
                    Value = td.DetailCode,
                    Text = td.CodeDescShort,
                    Selected = SelItm
                });

                // Reset after each row so a match never carries over to later rows.
                SelItm = false;
            }
            return Sli;
        }

    } // End Class
}
