using System.Reflection;
using System.Runtime.InteropServices;

// RevitApplication.ApplicationId reads the Guid (it is the AddInId in the .addin manifest),
// ProductName reads the product and Supplier the company.
[assembly: AssemblyProduct("MC Next")]
[assembly: AssemblyCompany("DRATEZO Software")]
[assembly: Guid("1FE10971-A7D6-476A-A113-3F50C0B173C2")]
