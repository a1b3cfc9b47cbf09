/*
 * Declares callbacks for a worker's failure, which carries an exception, and for its success.
 */
using System;

namespace NamedPipeWrapper.Threading
{
    delegate void WorkerExceptionEventHandler(Exception exception);
    delegate void WorkerSucceededEventHandler();
}
