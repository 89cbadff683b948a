/*
 * Wraps one mode State for display, with a Value its owner sets and a reset command that hands
 * this item back to the owner's callback.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// One state of the current mode with its value as the device reports it.
    /// </summary>
    public class StateItem : ObservableObject
    {
        private string value;

        public StateItem(State state, Action<StateItem> reset)
        {
            State = state;
            // The callback receives the item itself, so one handler can serve every state.
            ResetCommand = new RelayCommand(() => reset(this));
        }

        public State State { get; }

        public string Name => State.Name;

        public string Value
        {
            get { return value; }
            set { Set(ref this.value, value); }
        }

        public bool Resetable => State.Resetable;

        public RelayCommand ResetCommand { get; }

        /// <summary>
        /// Automation ids are built from State.Index; for example, index 3 gives Status3_Name,
        /// Status3_Value and Status3_Reset.
        /// </summary>
        public string NameAutomationId => $"Status{State.Index}_Name";

        public string ValueAutomationId => $"Status{State.Index}_Value";

        public string ResetAutomationId => $"Status{State.Index}_Reset";
    }
}
