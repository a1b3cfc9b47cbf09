/*
 * Declares a delegate type whose handlers receive a single Exception argument.
 */
using NamedPipeWrapper.Threading;

using System;
using System.IO.Pipes;

namespace NamedPipeWrapper
{
    public delegate void PipeExceptionEventHandler(Exception exception);

 
}
