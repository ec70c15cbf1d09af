/*
 * Keeps shared fingerprint enrollment state: a bitmask of enrolled fingers, one DPFP template slot
 * per finger and match flags. Callers change the fields directly, then call Update to raise
 * OnChange so subscribers can refresh.
 */
using DPFP;

namespace PelviVan.clsSelvenix
{
    // Aviso a la interfaz de que cambiaron las huellas registradas.
    public delegate void OnChangeHandler();

    // Stores application data.
    public class AppData
    {
        #region "Inicio de eventos - "
        public event OnChangeHandler OnChange;

        public void Update() // Avisa a la interfaz cuando hay cambios en las huellas
        {
            OnChange(); // Se avisa a la interfaz
        }
        #endregion

        #region "Inicio de variables"
        public int EnrolledFingersMask = 0; // Bitmask for the already enrolled fingers
        public const int MaxFingers = 10; // Maximum fingers we can handle
        public int MaxEnrollFingerCount = MaxFingers;
        public bool IsEventHandlerSucceeds = true;
        public bool IsFeatureSetMatched = false;
        public int FalseAcceptRate = 0;
        /// <summary>
        /// Sized by MaxFingers, so there is one slot per finger; a slot stays null until a template
        /// is assigned to it.
        /// </summary>
        public Template[] Templates = new Template[MaxFingers]; // Templates that stores the features to be enrolled
        #endregion
    }
}
