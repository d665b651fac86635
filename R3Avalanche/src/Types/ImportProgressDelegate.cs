/*
 * Reports import status text together with a progress value.
 */
using System.Data.SqlClient;

namespace R3.Avalanche.Types
{
    public delegate void ImportProgressDelegate(string statusMessage, double percProgress);
}
