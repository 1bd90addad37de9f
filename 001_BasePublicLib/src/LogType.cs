/*
 * Log severity levels, numbered from 1 for DEBUG to 5 for FATAL.
 */
namespace BasePublicLib
{
    public enum LogType
    {
        DEBUG=1,
        INFO=2 , 
        WARN=3 ,
        ERROR=4 ,
        FATAL=5
    }
}
