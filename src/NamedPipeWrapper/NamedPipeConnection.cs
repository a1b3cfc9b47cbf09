/*
 * Declares callbacks over a connection typed by its read and write classes: one takes only the
 * connection, the other also takes an exception.
 */
using System;
using System.IO.Pipes;
using System.Security.Principal;


namespace NamedPipeWrapper
{
    public delegate void ConnectionEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection)
        where TRead : class
        where TWrite : class;

    public delegate void ConnectionExceptionEventHandler<TRead, TWrite>(
        NamedPipeConnection<TRead, TWrite> connection, Exception exception)
        where TRead : class
        where TWrite : class;
}
