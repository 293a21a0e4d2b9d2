/*
 * Immutable event data that reports which installer action runs for which component, its position
 * among all actions, and the current status. Every value is set once in the constructor and
 * exposed through getter-only properties.
 */
using JaldeMex.Installer.Utilities;
using System;

namespace JaldeMex.Installer.Engine.Facade
{
    /// <summary>
    /// Senders build a new instance for each report, because the properties cannot be changed after
    /// construction.
    /// </summary>
    public class ActionInformationEventArgs : EventArgs
    {
        public ActionInformationEventArgs(string componentName, int currentActionIndex, int actionsCount, InstallerAction currentAction, InstallerStatusDto currentStatus)
        {
            this.ComponentName = componentName;
            this.CurrentActionIndex = currentActionIndex;
            this.ActionsCount = actionsCount;
            this.CurrentAction = currentAction;
            this.CurrentStatus = currentStatus;
        }

        public InstallerAction CurrentAction { get; }

        public InstallerStatusDto CurrentStatus { get; }

        public int ActionsCount { get; }

        public int CurrentActionIndex { get; }

        public string ComponentName { get; }
    }
}
