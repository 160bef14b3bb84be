/*
 * Configures an OxyPlot controller so that right-click snaps the tracker, left-click pans, and
 * Ctrl+Alt+C is unbound. A mouse-down goes to the plot model first, and only if it stays unhandled
 * does the gesture run its bound commands.
 */
using OxyPlot;
using System;
using System.Linq;

namespace BrineLia.SyraRia
{
    public class Chart2DViewController : PlotController
    {
        public Chart2DViewController()
            : base()
        {
            this.UnbindMouseDown(OxyMouseButton.Right);
            this.UnbindMouseDown(OxyMouseButton.Left);
            this.BindMouseDown(OxyMouseButton.Right, OxyPlot.PlotCommands.SnapTrack);
            
            this.BindMouseDown(OxyMouseButton.Left, OxyPlot.PlotCommands.PanAt);
            this.UnbindKeyDown(OxyKey.C, OxyModifierKeys.Control | OxyModifierKeys.Alt);
        }

        /// <summary>
        /// Adds the binding next to any already bound to the same gesture instead of replacing it,
        /// and ignores a null command.
        /// </summary>
        protected new void BindCore(OxyInputGesture gesture, IViewCommand command)
        {
            if (command != null)
            {
                this.InputCommandBindings.Add(new InputCommandBinding(gesture, command));
            }
        }

        private InputCommandBinding[] GetCommands(OxyInputGesture gesture)
        {
            return InputCommandBindings.Where(icb => icb.Gesture.Equals(gesture)).ToArray();
        }

        public sealed override bool HandleGesture(IView view, OxyInputGesture gesture, OxyInputEventArgs args)
        {
            InputCommandBinding[] icba = GetCommands(gesture);

            // Starts true only if some binding matches, so an unbound gesture returns false, and a
            // failing command makes it false while the rest still run.
            bool bRetval = icba.Length > 0;
            foreach (InputCommandBinding icb in icba)
            {
                if (!this.HandleCommand(icb.Command, view, args))
                {
                    bRetval = false;
                }
            }
            return bRetval;
        }

        public override bool HandleMouseDown(IView view, OxyMouseDownEventArgs args)
        {
            lock (this.GetSyncRoot(view))
            {
                if (view.ActualModel != null)
                {
                    view.ActualModel.HandleMouseDown(this, args);
                    if (args.Handled)
                    {
                        return true;
                    }
                }

                // The click count is part of the gesture, so a double-click matches only two-click
                // bindings.
                return this.HandleGesture(view, new OxyMouseDownGesture(args.ChangedButton, args.ModifierKeys, args.ClickCount), args);
            }
        }
    }
}
