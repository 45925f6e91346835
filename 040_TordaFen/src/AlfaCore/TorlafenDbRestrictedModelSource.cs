using System;
using QuanoLix;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using AlfaCore.Infrastructure;

namespace AlfaCore
{
    /// <summary>
    /// Контекст подключения к базе данных для задания по расписанию или внешней процедуры с доступом только к подготовленным запросам выборки
    /// </summary>
    public class AlfaDbRestrictedModelSource : AlfaModelSource
    {
        /// <summary>
        /// Контекст подключения к БД полноценного пользователя, который запустил выполнение процесса
        /// </summary>
        protected AlfaModelSource _parentMS;
        /// <summary>
        /// Тайм-аут для одной SQL-команды (одного запроса)
        /// </summary>
        private TimeSpan? _commandTimeout;

        #region Инициализация контекста подключения

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mainMS">Контекст родительского пользователя, который запустил выполнение процесса</param>
        public AlfaDbRestrictedModelSource(AlfaModelSource mainMS) : base(mainMS)
        {
            // Kept so Start can copy culture and session user from the launching context and
            // ClearSpecificDBAccess can hand data sets back to it; Start needs it non-null.
            _parentMS = mainMS;
        }
        public override AlfaModelSource MainSource => _parentMS;

        /// <summary>
        /// Псевдоним контекста подключения к БД
        /// </summary>
        public override AlfaMSAlias Alias
        {
            get { return @alias; }
            set { @alias = value; }
        }
        /// <summary>
        /// Установка параметров подключения к БД для Ограниченного пользователя
        /// </summary>
        /// <param name="db">Подключение к БД</param>
        protected override void SetDbOptions(AlfaDatabase db)
        {
            //Признак ограниченного подключения
            db.IsRestricted = true;
            //Проверка совместимости при создании объектов
            db.IsDatabaseCompatibilityCheckRequired = false;
            //Проверка блокировки базы данных
            db.IsDatabaseLockCheckRequired = false;
            //Установка индивидуального таймаута
            if (_commandTimeout != null)
                db.CommandTimeout = _commandTimeout.Value.ToSeconds();
        }

        /// <summary>
        /// Инициализация контекта подключения
        /// </summary>
        /// <param name="dbUser">Пользователь для подключения к БД</param>
        /// <param name="aCommandTimeout">Таймаут запроса</param>
        public void Start(AlfaDbRestrictedUser dbUser, TimeSpan? aCommandTimeout = null)
        {
            // Stored before CreateDbConnection because SetDbOptions reads it; null keeps the
            // connection's default command timeout.
            _commandTimeout = aCommandTimeout;

            // Cultures are copied from the parent so metadata and data formatting match the user
            // who started the process.
            SetMMCulture(_parentMS.MMCulture);
            SetDataCulture(_parentMS.DataCulture);

            //Использование текущего пользователя
            user = _parentMS.User.CreateSessionUser();

            //Переключение Alias модели источника данных на определенного ограниченного пользователя
            @alias.DatabaseUserName = dbUser.DBUserName;
            // Only the database credentials are switched; the session user above still comes from
            // the parent, so the restricted account's rights limit the queries.
            @alias.DatabaseUserPassword = dbUser.DBUserPassword;

            // Throws if IApplicationUniqueIDProvider is not registered in the parent's service
            // provider.
            string applicationUniqueID = _parentMS.ServiceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID;
            // Start must run before this context is used, since the connection is created only
            // here.
            this.DB = CreateDbConnection(applicationUniqueID);
        }
        #endregion

        #region Закрытие подключения
        /// <summary>
        /// Закрытие подключения к БД
        /// </summary>
        /// <param name="ds">Набор данных перечня объектов доступа к БД</param>
        public override void ClearSpecificDBAccess(AlfaDataSet ds)
        {
            // Errors are logged rather than rethrown so closing never interrupts the caller.
            try
            {
                Clear();
                // A null data set is allowed; otherwise it is rebound to the parent context so it
                // stays usable after this connection is cleared.
                if (ds != null)
                    ds.ms = _parentMS;
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Database, "RestrictedMS.Clear", ex, false);
            }
        }
        #endregion

    }
}
