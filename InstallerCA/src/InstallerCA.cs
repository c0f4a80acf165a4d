using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;

using Microsoft.Win32;

namespace InstallerCA
{
	[RunInstaller(true)]
	public partial class InstallerCA : Installer
	{
		public InstallerCA()
		{
			InitializeComponent();
		}

		public override void Install(System.Collections.IDictionary stateSaver)
		{
			base.Install(stateSaver);

			string v_tar = Context.Parameters["targetdir"];
			string v_inloc = "";

			RegistryKey oCode = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
			RegistryKey oMGC = oCode?.CreateSubKey("Welverio", RegistryKeyPermissionCheck.ReadWriteSubTree);
			RegistryKey oShLib = oMGC?.CreateSubKey("Конвертер", RegistryKeyPermissionCheck.ReadWriteSubTree);

			//запрашиваем информацию о предыдущих установка
			//InstLoc - предыдущий каталог установки
			if (oShLib!=null)
            {
				v_inloc = oShLib.GetValue("InstLoc","").ToString();
			}

			// An empty value means no earlier folder was recorded, so no question is asked.
			if (!String.IsNullOrEmpty(v_inloc))
            {
				//проверяем, что предыдущий каталог установки идентичен текущему
				if (v_inloc.ToUpper() !=v_tar.ToUpper())
                {
					if (System.Windows.Forms.MessageBox.Show("Каталог установки программы (\"" + v_tar.TrimEnd(new char[] { '\\' }) + "\") отличается от ранее использумого (\"" + v_inloc.TrimEnd(new char[] { '\\' }) + "\"). Предыдущие настройки программы не будут использованы."
											     + " Продолжить установку?", "Вопрос", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					{
						// Throwing from Install makes the framework roll back the installation,
						// and the stored folder stays unchanged because the write below is never
						// reached.
						throw new InstallException("Установка прервана!");
					}
                }
			}

			//сохраняем информацию о каталоге установки
			if (oShLib != null)
			{
				// This is reached only when the folders match or the user agreed, so the next
				// install compares against this folder.
				oShLib.SetValue("InstLoc", Context.Parameters["targetdir"], RegistryValueKind.String);
			}
		}
	}
}
