// Stand-in for the COM interop of Microsoft's ADO extensions (ADOX), which no registry serves
// and Linux lacks. Create only makes the empty file that the connection string's Data Source
// names; it builds no Access database.
using System;
using System.IO;

namespace ADOX
{
    public interface Catalog
    {
        object Create(string ConnectString);
    }

    public class CatalogClass : Catalog
    {
        public object Create(string ConnectString)
        {
            foreach (string part in ConnectString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    File.Create(part.Substring(eq + 1).Trim()).Close();
                }
            }
            return null;
        }
    }
}
