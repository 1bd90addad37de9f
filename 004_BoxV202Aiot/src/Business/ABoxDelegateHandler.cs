/*
 * Parameterless callback types: DoHandler returns nothing and DoesHandler returns a bool.
 */
namespace BoxV2_02_Aiot.Business
{
    public delegate void DoHandler();
    public delegate bool DoesHandler();
}
