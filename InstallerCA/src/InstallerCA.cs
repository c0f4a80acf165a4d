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

			string targetDir = Context.Parameters["targetdir"];
			string previousDir = "";

			RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
			RegistryKey makerKey = softwareKey?.CreateSubKey("Welverio", RegistryKeyPermissionCheck.ReadWriteSubTree);
			RegistryKey programKey = makerKey?.CreateSubKey("Конвертер", RegistryKeyPermissionCheck.ReadWriteSubTree);

			//запрашиваем информацию о предыдущих установка
			//InstLoc - предыдущий каталог установки
			if (programKey!=null)
            {
				previousDir = programKey.GetValue("InstLoc","").ToString();
			}

			// An empty value means no earlier folder was recorded, so no question is asked.
			if (!String.IsNullOrEmpty(previousDir))
            {
				//проверяем, что предыдущий каталог установки идентичен текущему
				if (previousDir.ToUpper() !=targetDir.ToUpper())
                {
					if (System.Windows.Forms.MessageBox.Show("Каталог установки программы (\"" + targetDir.TrimEnd(new char[] { '\\' }) + "\") отличается от ранее использумого (\"" + previousDir.TrimEnd(new char[] { '\\' }) + "\"). Предыдущие настройки программы не будут использованы."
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
			if (programKey != null)
			{
				// This is reached only when the folders match or the user agreed, so the next
				// install compares against this folder.
				programKey.SetValue("InstLoc", Context.Parameters["targetdir"], RegistryValueKind.String);
			}
		}
	}
}
