/*
 * Outcome of an update-service call: a reply arrived, or an exception occurred.
 */
using System;

namespace CYDAREL.Enums
{
    public enum ResponseStatus
    {
        Success,
        Exception
    }
}
