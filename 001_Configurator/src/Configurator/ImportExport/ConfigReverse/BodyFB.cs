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
        public List<BodyLegs> Input { get { return legs.Where<BodyLegs>(v => v.RegType == Enums.RegType.Input || v.RegType == Enums.RegType.Const).OrderBy<BodyLegs, byte>(v => v.Order).ToList<BodyLegs>(); } }
        public List<BodyLegs> Output { get { return legs.Where<BodyLegs>(v => v.RegType == Enums.RegType.Output).OrderBy<BodyLegs, byte>(v => v.Order).ToList<BodyLegs>(); } }
        public List<BodyLegs> Variable { get { return legs.Where<BodyLegs>(v => v.RegType == Enums.RegType.Variable).OrderBy<BodyLegs, byte>(v => v.Order).ToList<BodyLegs>(); } }
        public int CodeFb { get { return codeFB; } }
        public bool IsRunTime { get { return isRunTime; } }
    }
}
