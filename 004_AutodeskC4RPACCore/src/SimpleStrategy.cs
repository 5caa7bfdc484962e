/*
 * Writes debug log lines through its own child execution context and passes each activity and the
 * completion signal on to the base strategy; Execute only logs.
 */
using Autodesk.Dorvanex;
using static Autodesk.Dorvanex.ApplicationServices;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.PAC.Core
{
    internal class SimpleStrategy : AbstractStrategy
    {
        /// <summary>
        /// Each instance creates its child context once, when it is built, and uses it for every
        /// log call.
        /// </summary>
        IExecutionContext context = Context.CreateChildContext();

        internal SimpleStrategy()
        {
        }

        public override void Execute()
        {
            context.GetLogger().Debug("SimpleStrategy: Execute");
        }

        public override void OnNext(ActivityInfo value)
        {
            context.GetLogger().Debug("SimpleStrategy: OnNext");
            base.OnNext(value);
        }

        public override void OnCompleted()
        {
            context.GetLogger().Debug("SimpleStrategy: OnCompleted");
            base.OnCompleted();
        }
    }
}
