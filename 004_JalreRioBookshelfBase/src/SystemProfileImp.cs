using System.Management;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace JalreRio.Bookshelf.Base
{
}
