using MaterialDesignThemes.Wpf;

namespace PelviVan.winDialogos
{
    /// <summary>
    /// DataContext de las ventanas que muestran mensajes en su Snackbar.
    /// </summary>
    public class clsMostrarSnackBar
    {
        public clsMostrarSnackBar(SnackbarMessageQueue ColaMensajes)
        {
            MessageQueue = ColaMensajes;
        }

        public SnackbarMessageQueue MessageQueue { get; set; }
    }
}
