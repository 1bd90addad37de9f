// Lets the tests reach the free-monitor document (FreeMonitDoc, FMOrder), which the pages use internally.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BoxV2_02.Tests")]
