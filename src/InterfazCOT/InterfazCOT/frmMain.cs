/*
 * Runs as a one-shot form: on load it loads parameters, then writes the current time of day to a
 * file beside the executable, runs modSAP.procesarCOT and closes the form. If parameters fail to
 * load, it closes at once and writes nothing.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace InterfazCOT
{
    public partial class frmMain : Form
    {

        public frmMain()
        {
            InitializeComponent();
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            cmdStart();
        }

        void cmdStart()
        {
            if (modGlobal.LoadParameters() == false)
            {
                this.Close();
                return;
            }

            StreamWriter sw_ult = File.CreateText(AppDomain.CurrentDomain.BaseDirectory + "\\ulitima_ejecucion.txt");
            sw_ult.WriteLine(DateTime.Now.TimeOfDay);
            sw_ult.Close();

            modSAP.procesarCOT();

            this.Close();
        }

    }
}
