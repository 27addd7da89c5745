/*
 * One-method contract; each implementer decides how pooled connections get emptied.
 */
using System.Data.SqlClient;

namespace Valnotia
{
    public interface IClearConnectionPool
    {
        /// <summary>
        /// The cn argument selects whose pool gets cleared.
        /// </summary>
        void ClearConnectionPool(IConnectDb cn);
    }
}
