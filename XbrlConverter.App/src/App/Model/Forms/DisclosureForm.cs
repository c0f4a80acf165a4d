using System.Collections.Generic;
using XbrlConverter.Model.Xlsx;

namespace XbrlConverter.App.Model.Forms
{
    /// <summary>
    /// Отчетная форма
    /// </summary>
    public class DisclosureForm
    {
        /// <summary>Роли по отчетной форме</summary>
        private readonly List<XbrlReportRole> roles = new List<XbrlReportRole>();

        /// <summary>Наиментование отчетной формы</summary>
        public virtual string Label { get; }
        /// <summary>
        /// Код отчетной формы
        /// </summary>
        public virtual string Code { get; }
        /// <summary>Доступ к ролям</summary>
        public List<XbrlReportRole> Roles
        {
            // The live list is returned, so callers can add roles without AddRole.
            get { return roles; }
        }

        /// <summary>Добавить роль</summary>
        public void AddRole(XbrlReportRole t)
        {
            this.Roles.Add(t);
        }

        /// <summary>Добавить роли</summary>
        public void AddRoles(IEnumerable<XbrlReportRole> t)
        {
            this.Roles.AddRange(t);
        }
        /// <summary>
        /// Возвращает, совместим ли текущий модуль с остальными модулями
        /// </summary>
        /// <param name="forms">Сравниваемые модули</param>
        public virtual bool IsCompatible(ICollection<DisclosureForm> forms)
        {
            return true;
        }
    }
}
