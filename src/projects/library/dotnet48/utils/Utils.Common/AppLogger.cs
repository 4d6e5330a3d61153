using Microsoft.Extensions.Logging;
using System;

namespace PELDEBEX.Utils.Common
{
    /// <summary>
    /// Static, so providers added to this factory stay for the whole process, including in every
    /// later test.
    /// </summary>
    public static class AppLogger
    {
        /// <summary>
        /// Общая фабрика логгеров приложения; приложение добавляет в неё своих провайдеров
        /// </summary>
        public static ILoggerFactory LoggerFactory { get; } = new Microsoft.Extensions.Logging.LoggerFactory();

        /// <summary>
        /// Создание логгера для типа
        /// </summary>
        /// <param name="type">Тип, от имени которого пишется журнал</param>
        /// <returns>Логгер общей фабрики</returns>
        public static ILogger CreateLogger(Type type)
        {
            return LoggerFactory.CreateLogger(type);
        }
    }
}
