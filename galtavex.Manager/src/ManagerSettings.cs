/*
 * Defines an empty ApplicationSettings subclass whose constructor passes its own type to the base
 * constructor.
 */
using Itenso.Configuration;

namespace LorreTro.Manager {
    public class ManagerSettings : ApplicationSettings {
        #region Constructor

        public ManagerSettings() : base((object)typeof(ManagerSettings)) {
        }

        #endregion
    }
}
