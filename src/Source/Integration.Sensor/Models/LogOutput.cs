/*
 * Defines a delegate type for callbacks that each receive one log message string.
 */
namespace Integration.Sensor.Models
{
    public delegate void LogOutput(string logMessage);


}
