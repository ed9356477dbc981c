/*
 * Holds a session's outcome: a UTC time stamped when the object is created, plus error and result
 * text.
 */
using System;
namespace PENLib
{
    public class Session
    {
        public DateTime Date = DateTime.UtcNow;
        public string Error;
        public string Result;
    }
}
