namespace BoxUser.Business.OpcServer
{
}
