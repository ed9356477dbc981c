/*
 * Contract for an object that exposes two settable modification text values.
 */
using System;

namespace sessioninterfaces
{
    public interface IFSSharedObject
    {
        String Modification { get; set; }
        String FailedModification { get; set; }
    }
}
