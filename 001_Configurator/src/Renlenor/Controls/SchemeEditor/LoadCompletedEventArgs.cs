/*
 * Event data giving the counts from a finished load: blocks, lines and errors.
 */
using System;
using Configurator;
namespace Renlenor.Controls.SchemeEditor
{
    public class LoadCompletedEventArgs: EventArgs
    {
        /// <summary>
        /// The fields are readonly, so the counts set in the constructor cannot change afterwards.
        /// </summary>
        public readonly int TotalBlocks;
        public readonly int TotalLines;
        public readonly int Errors;
        public LoadCompletedEventArgs(int totalBlocks, int totalLines, int errors)
        {
            this.TotalLines = totalLines;
            this.TotalBlocks = totalBlocks;
            this.Errors = errors;
        }
    }
}
