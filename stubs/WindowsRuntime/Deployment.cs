// Stand-in for the Windows runtime's package manager. The installed packages are the family names
// that the environment variable INSTALLED_PACKAGE_FAMILIES lists, separated by commas (unset: none).
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            var families = Environment.GetEnvironmentVariable("INSTALLED_PACKAGE_FAMILIES") ?? string.Empty;
            return families.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(familyName => new Package(familyName.Trim()))
                .ToList();
        }
    }
}

namespace Windows.ApplicationModel
{
    public class Package
    {
        public PackageId Id { get; }

        internal Package(string familyName)
        {
            Id = new PackageId { FamilyName = familyName };
        }
    }

    public class PackageId
    {
        public string FamilyName { get; internal set; }
    }
}
