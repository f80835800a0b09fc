namespace PelsaRix.Config {
    /// <summary>
    /// Доступные варианты проверки отправителей
    /// </summary>
    public enum GroupConditions {

        /// <summary>
        /// Политика отключена
        /// </summary>
        NoneGroupPolicy,

        /// <summary>
        /// Отправитель состоит хоть в одном списке рассылки из перечисленных
        /// </summary>
        SenderIsInOneOfGroup,

        /// <summary>
        /// Отправитель состоит во всех рассылках из перечисленных
        /// </summary>
        SenderIsInAllGroup,

        /// <summary>
        /// Отправитель не состоит хоть в одном из списков рассылки из перечисленных
        /// </summary>
        SenderIsNotInOneOfGroup,

        /// <summary>
        /// Отправитель не состоит ни в одном из списков рассылки из перечисленных
        /// </summary>
        SenderIsNotInAllGroup,

        /// <summary>
        /// Отправитель совпадает с пользователем организации
        /// </summary>
        SenderFromInOrganization,

        /// <summary>
        /// Отправитель не совпадает с пользователем организации
        /// </summary>
        SenderFromNotInOrganization,

        /// <summary>
        /// Отправитель состоит хоть в одном списке из перечисленных
        /// </summary>
        SenderIsInList,

        /// <summary>
        /// Отправитель не состоит ни в одном из перечисленных списков
        /// </summary>
        SenderIsNotInList,
    }

    /// <summary>
    /// Доступные варианты проверки наличия заголовка
    /// </summary>
    public enum HeaderConditions {

        /// <summary>
        /// Заголовков любое значение
        /// </summary>
        Any,

        /// <summary>
        /// Существует хотябы один заголовок из перечисленных
        /// </summary>
        ExistsOne,

        /// <summary>
        /// Не существует ни одного заголовка из перечисленных
        /// </summary>
        NonExistsOne,
    }

    /// <summary>
    /// Доступные варианты проверки получателей
    /// </summary>
    public enum RecipientConditions {

        /// <summary>
        /// Политика отключена
        /// </summary>
        NoneRecipientPolicy,

        /// <summary>
        /// Получатель состоит хоть в одном списке рассылки из перечисленных
        /// </summary>
        OneOfRecipientInList,

        /// <summary>
        /// Получатель состоит во всех рассылках из перечисленных
        /// </summary>
        AllRecipientInList,

        /// <summary>
        /// Получатель не состоит хоть в одном из списков рассылки из перечисленных
        /// </summary>
        OneOfRecipientNotInList,

        /// <summary>
        /// Получатель не состоит ни в одном из списков рассылки из перечисленных
        /// </summary>
        AllRecipientNotInList,

        /// <summary>
        /// Получатель совпадает хоть с одной из рассылок из перечисленных
        /// </summary>
        SentToOneOfGroup,

        /// <summary>
        /// Получатель совпадает с пользователем организации
        /// </summary>
        SentToInOrganization,

        /// <summary>
        /// Получатель не совпадает с пользователем организации
        /// </summary>
        SentToNotInOrganization,
    }

    /// <summary>
    /// Уровни детализации лога
    /// </summary>
    public enum RouterLogLevel {

        /// <summary>
        /// Только ошибки
        /// </summary>
        OnlyError,

        /// <summary>
        /// Полная запись событий
        /// </summary>
        FullDebug,
    }

    /// <summary>
    /// Доступные варианты проверки отправителей через регулярные выражения
    /// </summary>
    public enum SenderConditions {

        /// <summary>
        /// Отправитель совпадает с регулярным выражением,
        /// или сообщения от сервера когда отправитель пустой
        /// </summary>
        MatchPattern,

        /// <summary>
        /// Отправитель не совпадает с регулярным выражением,
        /// и не сообщения от сервера когда отправитель пустой
        /// </summary>
        NoMatchPattern,
    }

    /// <summary>
    /// Доступные варианты проверки темы
    /// </summary>
    public enum SubjectConditions {

        /// <summary>
        /// Политика отключена
        /// </summary>
        NoneSubjectPolicy,

        /// <summary>
        /// Тема совпадает хотябы с одной фразой из перечисленных
        /// </summary>
        OneOfStringIsInSubject,

        /// <summary>
        /// Тема совпадает хотябы с одним словом из перечисленных
        /// </summary>
        OneOfWordIsInSubject,

        /// <summary>
        /// Тема совпадает со всеми фразами из перечисленных
        /// </summary>
        AllStringIsInSubject,

        /// <summary>
        /// Тема совпадает со всеми словами из перечисленных
        /// </summary>
        AllWordIsInSubject,

        /// <summary>
        /// Тема не совпадает хотябы с одной фразой из перечисленных
        /// </summary>
        OneOfStringIsNotInSubject,

        /// <summary>
        /// Тема не совпадает хотябы с одним словом из перечисленных
        /// </summary>
        OneOfWordIsNotInSubject,

        /// <summary>
        /// Тема не совпадает ни с одной фразой из перечисленных
        /// </summary>
        AllStringIsNotInSubject,

        /// <summary>
        /// Тема не совпадает ни с одним словом из перечисленных
        /// </summary>
        AllWordIsNotInSubject,

        /// <summary>
        /// Тема пустая
        /// </summary>
        SubjectIsNull,
    }
}
