using System.Reflection;
using System.Runtime.InteropServices;

// RevitApplication.ApplicationId reads the Guid (it is the AddInId in the .addin manifest) and
// ProductName reads the product.
[assembly: AssemblyProduct("MC Start")]
[assembly: AssemblyCompany("DRATEZO Software")]
[assembly: Guid("7E1560DB-90D5-4601-A321-AF5BCB6288EF")]
