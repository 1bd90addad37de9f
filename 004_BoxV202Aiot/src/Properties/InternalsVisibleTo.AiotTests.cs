// Lets the tests reach the free-monitor document (FreeMonitDoc), which the free monitor page uses internally.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BoxV2_02_Aiot.Tests")]
