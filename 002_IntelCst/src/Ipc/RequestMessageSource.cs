/*
 * Empty marker attribute that tags request message classes, such as SdkHandshakeRequestMessage;
 * applies only to classes.
 */
using System;

namespace Intel.Cst.Ipc
{
    [AttributeUsage(AttributeTargets.Class)]
    class RequestMessageSource: Attribute
    {}
}
