// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.
using System.Collections.Generic;

namespace Mafi.Core.Input
{
    /// <summary>A player action that the next simulation step applies.</summary>
    public interface IInputCommand
    {
        void Apply(DependencyResolver resolver);
    }

    public interface IInputScheduler
    {
        void ScheduleInputCmd<T>(T cmd) where T : IInputCommand;
    }

    public class InputScheduler : IInputScheduler
    {
        private readonly List<IInputCommand> m_pending = new List<IInputCommand>();

        public IReadOnlyList<IInputCommand> Pending => m_pending;

        public void ScheduleInputCmd<T>(T cmd) where T : IInputCommand
        {
            m_pending.Add(cmd);
        }

        /// <summary>Applies the queued commands in order and empties the queue.</summary>
        public void ProcessPending(DependencyResolver resolver)
        {
            IInputCommand[] commands = m_pending.ToArray();
            m_pending.Clear();
            foreach (IInputCommand cmd in commands)
                cmd.Apply(resolver);
        }
    }
}
