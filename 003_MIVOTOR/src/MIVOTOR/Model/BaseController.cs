using System;
using System.Collections.Generic;
using System.Linq;
using MinoVel.Entities;
using MinoVel.Infrastructure.Common;

namespace MIVOTOR.Model
{
    /// <summary>
    /// Базовый класс контроллера: его сетевые переменные и учёт неудачных обращений.
    /// </summary>
    public abstract class BaseController<TNetVar> : IController where TNetVar : NetworkVariable
    {
        private int _fails;
        private bool _lost;

        protected abstract IEnumerable<NodeChange> DoAssurePropExist(Node node, Node netVarsNode);

        protected abstract string DoGetReadableName();

        /// <summary>
        /// Создаёт в узле контроллера недостающие свойства; возвращает изменения узлов.
        /// </summary>
        public IEnumerable<NodeChange> CreateNecessaryProps(Node node, Node netVarsNode)
        {
            ConnectionTag = node.Properties.FirstOrDefault(p => p.HasTag("ConnectionTag"));
            return DoAssurePropExist(node, netVarsNode).ToList();
        }

        public void SetNetVars(IEnumerable<TNetVar> netVars, Action<PropertyValue> onChanged)
        {
            NetVars = netVars.ToList();
            foreach (var nv in NetVars)
                nv.WaitPeriod = WaitPeriod;
        }

        public IEnumerable<TNetVar> NetVars { get; private set; } = new TNetVar[0];

        public TimeSpan WaitPeriod { get; set; }

        /// <summary>
        /// Свойство узла контроллера (тег "ConnectionTag"), показывающее наличие связи.
        /// </summary>
        public NodeProperty ConnectionTag { get; private set; }

        public DateTime LastAccessTime { get; set; }

        /// <summary>
        /// Потерянный контроллер опрашивается снова не раньше, чем через WaitPeriod после последнего обращения.
        /// </summary>
        public bool ShouldConnect
        {
            get { return !_lost || DateTime.Now - LastAccessTime >= WaitPeriod; }
        }

        public bool CountOneFailMoreAndCheckIsEnough(int maxVal)
        {
            return _lost = ++_fails >= maxVal;
        }

        public void Succeeded()
        {
            _fails = 0;
            _lost = false;
        }

        public string GetReadableName()
        {
            return DoGetReadableName();
        }
    }
}
