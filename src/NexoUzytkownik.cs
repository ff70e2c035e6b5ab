namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// A nexo operator as listed in StartWindow.
    /// </summary>
    public class NexoUzytkownik
    {
        public string Login { get; set; }
        public string Nazwa { get; set; }

        public NexoUzytkownik(string login, string nazwa)
        {
            Login = login;
            Nazwa = nazwa;
        }
    }
}
