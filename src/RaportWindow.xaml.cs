/*
 * Shows import results in a grid and exports them to an Excel workbook. DodajInfo turns each
 * WynikOperacji into a DGVRow with a colour code and appends it, and the labelEksportuj handler
 * reads the grid items back in order to fill the sheet. Closing only hides the window, so rows
 * keep accumulating until Dispose clears the grid.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using OfficeOpenXml;
using System.Windows.Forms;

namespace Nexo_Import_Kontrahentow_XLS
{
    /// <summary>
    /// Interaction logic for RaportWindow.xaml
    /// </summary>
    public partial class RaportWindow : Window
    {
        int rowIndex = 2;
        public RaportWindow()
        {
            InitializeComponent();
            // NaN is WPF's Auto height, so each row grows to fit multi-line messages.
            this.dataGridView1.RowHeight = Double.NaN;
        }

        /// <summary>
        /// One grid row: wiersz holds the source Excel row number, and kolor holds a code from 1 to
        /// 3 set by DodajInfo.
        /// </summary>
        public class DGVRow
        {
            public String wiersz { get; set; }
            public String symbol { get; set; }
            public String nazwa { get; set; }
            public String status { get; set; }
            public String wiadomosc { get; set; }
            public int kolor { get; set; }
        }

        public void DodajInfo(WynikOperacji wynikOperacji)
        {
            DGVRow nowyWiersz = new DGVRow();
            nowyWiersz.wiersz = wynikOperacji.WierszExcela.ToString();
            nowyWiersz.symbol = wynikOperacji.Symbol;
            nowyWiersz.nazwa = wynikOperacji.Nazwa;
            nowyWiersz.wiadomosc = wynikOperacji.Bledy;
            // A Blad status gives 3 whatever the message. Any other status gives 2 if it still has
            // a non-empty message, otherwise 1. For example, Blad with text gives 3 because this
            // first test excludes Blad.
            if (wynikOperacji.Status != EStatusOperacji.Blad && wynikOperacji.Bledy != null && wynikOperacji.Bledy != "")
            {
                nowyWiersz.kolor = 2;
            }
            else if (wynikOperacji.Status == EStatusOperacji.Blad)
            {
                nowyWiersz.kolor = 3;
            }
            else
            {
                nowyWiersz.kolor = 1;
            }
            nowyWiersz.status = wynikOperacji.Status.ToString();
            this.dataGridView1.Items.Add(nowyWiersz);
        }

        public void Dispose()
        {
            // Refresh redraws the now empty grid, and the forced collection then finalizes the
            // released rows.
            this.dataGridView1.Items.Clear();
            this.dataGridView1.Items.Refresh();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps this instance alive for reuse, and Hide only makes it
            // invisible.
            e.Cancel = true;
            this.Hide();
        }

        private void labelEksportuj_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (var p = new ExcelPackage())
                {
                    // The sheet returned by Add is used directly; EPPlus on .NET numbers sheets
                    // from 0, so Worksheets[1] would not exist in a one-sheet package.
                    ExcelWorksheet ws = p.Workbook.Worksheets.Add("Raport");
                    ws.Cells[1, 1].Value = "Lp.";
                    ws.Cells[1, 2].Value = "Symbol";
                    ws.Cells[1, 3].Value = "Nazwa";
                    ws.Cells[1, 4].Value = "Status";
                    ws.Cells[1, 5].Value = "Opis";
                    // Grid item i goes to sheet row i + 2 below the header, with Lp. set to i + 1,
                    // so the first item fills row 2 as "1". The wiersz number is not exported.
                    for (int i = 0; i < dataGridView1.Items.Count; i++)
                    {
                        ws.Cells[i + 2, 1].Value = (i + 1).ToString();
                        ws.Cells[i + 2, 2].Value = (dataGridView1.Items[i] as DGVRow).symbol;
                        ws.Cells[i + 2, 3].Value = (dataGridView1.Items[i] as DGVRow).nazwa;
                        ws.Cells[i + 2, 4].Value = (dataGridView1.Items[i] as DGVRow).status;
                        // Line feeds are removed so the message stays on one line in the cell, and
                        // a null message leaves the cell empty.
                        ws.Cells[i + 2, 5].Value = (dataGridView1.Items[i] as DGVRow).wiadomosc?.Replace("\n", "");
                    }
                    using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                    {
                        saveFileDialog.Filter = "Excel|*.xlsx";
                        saveFileDialog.Title = "Zapisz raport Importu";
                        saveFileDialog.FileName = "Raport Importu";
                        // The workbook is built before the dialog opens, so cancelling discards it
                        // when the using block ends.
                        if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            p.SaveAs(new System.IO.FileInfo(saveFileDialog.FileName));
                            System.Windows.Forms.MessageBox.Show("Zapisano", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while building or saving the file are shown here instead of leaving the
                // click handler.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
