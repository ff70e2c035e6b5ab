// Stand-in for the maker's add-on library ApiNexoDodatki: shared code of the "send a suggestion" and
// "report a bug" windows (not the real library).
using System;
using System.Windows;
using System.Windows.Controls;

namespace ApiNexoDodatki
{
    /// <summary>
    /// Buduje w kodzie zawartość okna zgłoszenia: pole tekstowe oraz przyciski "Wyślij" i "Zamknij".
    /// "Wyślij" przekazuje tekst do usługi producenta (ApiZenrilor.WyslijLog), a błąd pokazuje w MessageBox.
    /// </summary>
    internal static class OknoZgloszenia
    {
        public static void Zbuduj(Window okno, string tytul, string rodzaj, string nip, DaneDodatku dodatek, string tekst)
        {
            okno.Title = tytul;
            okno.Width = 500;
            okno.Height = 350;
            okno.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            TextBox poleTekstu = new TextBox
            {
                Text = tekst ?? "",
                AcceptsReturn = true,
                AcceptsTab = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Margin = new Thickness(8)
            };

            Button przyciskWyslij = new Button { Content = "Wyślij", Width = 90, Margin = new Thickness(0, 0, 8, 0) };
            Button przyciskZamknij = new Button { Content = "Zamknij", Width = 90, IsCancel = true };

            przyciskWyslij.Click += (sender, e) =>
            {
                try
                {
                    new ApiZenrilor().WyslijLog(dodatek.Symbol, nip, dodatek.Wersja, "", rodzaj, poleTekstu.Text);
                    MessageBox.Show(okno, "Wysłano.", tytul, MessageBoxButton.OK, MessageBoxImage.Information);
                    okno.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(okno, ex.Message, tytul, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            };
            przyciskZamknij.Click += (sender, e) => okno.Close();

            StackPanel przyciski = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(8, 0, 8, 8)
            };
            przyciski.Children.Add(przyciskWyslij);
            przyciski.Children.Add(przyciskZamknij);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(przyciski, Dock.Bottom);
            panel.Children.Add(przyciski);
            panel.Children.Add(poleTekstu);

            okno.Content = panel;
        }
    }
}
