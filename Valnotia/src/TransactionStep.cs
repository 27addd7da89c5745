using System.Linq;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using Microsoft.Win32;
using Valnotia.Internal;

namespace Valnotia
{
    /// <summary>
    /// The delegate for a method that takes in a DBRetVal from a previous step of a Transaction and performs some logic and returns the result as the same kind of DBRetVal
    /// </summary>
    public delegate DBRetVal TransactionStep(DBRetVal prevStepRetVal, DB db);
}
