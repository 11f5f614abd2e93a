/*
 * Placeholder input with key code 0, whose value stays 0 and which is never down.
 */
using Rewired;
using Rewired.Utils.Classes.Data;

internal class EmptyKeyInput : IAxisReader {
    public EmptyKeyInput() : base(0) { }
}
