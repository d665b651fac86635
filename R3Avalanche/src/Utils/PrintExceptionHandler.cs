/*
 * Callback given a PrintDocument and the exception its printing raised.
 */
using System;
using System.Drawing.Printing;

namespace R3.Avalanche.Utils
{
    public delegate void PrintExceptionHandler(PrintDocument document, Exception printException);
}
