/*
 * Base for task data, holding an error text and exposing network-variable descriptions that
 * subclasses produce.
 */
using System.Collections.Generic;
using MinoVel.Entities;

namespace MELVINO.Model
{
	public abstract class TaskDataBase 
	{
		public string Error {get;set;}

	   public IEnumerable<string> GetNetVarsInfo()
	   {
	      return DoGetNetVarsInfo();
	   }

      protected abstract IEnumerable<string> DoGetNetVarsInfo();
	}
}
