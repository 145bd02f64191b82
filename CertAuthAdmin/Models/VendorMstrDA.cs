/*
 * Declares VendorMstrDA with no fields or methods.
 */
using Microsoft.Data.SqlClient;


namespace CertAuthAdmin.Models
{
    public class VendorMstrDA
    {

    }
}
