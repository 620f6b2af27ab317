/*
 * Decides whether an assembly is a production build from an AssemblyMetadata attribute keyed
 * "ProductionVersion"; a missing attribute, an unparsable value or any exception gives false.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace IpcOsRestoreToolCreator.Helpers
{
    public class DevOrProd
    {
        //Checks Assembly Metadata for ProductionVersion tag to determine if this is a production version
        public static bool GetProductionOrDevelopment(Assembly assembly)
        {
            try
            {
                var productionVersionValue = assembly.CustomAttributes.FirstOrDefault(x =>
                {
                    if (x.AttributeType.FullName != typeof(AssemblyMetadataAttribute).FullName) return false;
                    // Only key-value metadata pairs whose key is exactly "ProductionVersion"
                    // match, and the first such match is used.
                    if (x.ConstructorArguments.Count != 2) return false;

                    return x.ConstructorArguments[0].Value.ToString() == "ProductionVersion";
                });
                if (productionVersionValue == null) return false;

                // Values "1" and "01" give true; "0" or "true" give false.
                if (!int.TryParse(productionVersionValue.ConstructorArguments[1].Value.ToString(), NumberStyles.Integer, CultureInfo.CurrentCulture, out var production)) return false;

                return production == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
