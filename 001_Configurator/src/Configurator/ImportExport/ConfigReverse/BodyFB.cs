/*
 * Stores a block code, a run-time flag and a list of legs. It exposes the legs grouped by register
 * kind: inputs together with constants, then outputs, then variables, each sorted by Order.
 */
using Configurator.ImportExport;
using System.Collections.Generic;
using System.Linq;

namespace Configurator.ImportExport.ConfigReverse
{
    public struct BodyFB
    {
        private int codeFB;
        private bool isRunTime;
        public BodyFB(int codeFB, bool IsRunTime, List<BodyLegs> legs)
        {
            this.codeFB = codeFB;
            this.isRunTime = IsRunTime;
            this.legs = legs;
        }
        private List<BodyLegs> legs;
        /// <summary>
        /// Each read filters and sorts again and returns a new list, so adding to or removing from
        /// the returned list leaves the stored legs unchanged.
        /// </summary>
        public List<BodyLegs> Input { get { return legs.Where(v => v.RegType == Enums.RegType.Input || v.RegType == Enums.RegType.Const).OrderBy(v => v.Order).ToList(); } }
        public List<BodyLegs> Output { get { return legs.Where(v => v.RegType == Enums.RegType.Output).OrderBy(v => v.Order).ToList(); } }
        public List<BodyLegs> Variable { get { return legs.Where(v => v.RegType == Enums.RegType.Variable).OrderBy(v => v.Order).ToList(); } }
        public int CodeFb { get { return codeFB; } }
        public bool IsRunTime { get { return isRunTime; } }
    }
}
