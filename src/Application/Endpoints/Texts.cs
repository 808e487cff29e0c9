/*
 * Maps dotted keys, grouped by area (status, create, site, versions, publish, chat, tool, state,
 * result, undo, admin), to one sentence per language, with English, Russian and Armenian variants
 * in that constructor order. Get is the single read path: it finds the key in the shared static
 * dictionary, lets the Sentence pick the variant for the given language, and fills placeholders
 * only when values are passed. Keys exposes the same dictionary's key set. The dictionary is built
 * once when the type is first used, and nothing in this class changes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// The plugin's user-facing text, in Armenian, Russian and English. Every sentence the client
/// reads is one of these.
/// </summary>
/// <remarks>
/// Sentences take <c>{0}</c>, <c>{1}</c> placeholders where they interleave a value.
/// </remarks>
internal static class Texts
{
    /// <summary>The language used when the client's is neither Armenian nor Russian.</summary>
    public const string DefaultLanguage = "en";

    /// <summary>Every key the plugin holds.</summary>
    public static IReadOnlyCollection<string> Keys => All.Keys;

    /// <summary>The sentence for the client's language, with the placeholders filled in.</summary>
    public static string Get(string key, string language, params object[] args)
    {
        // The dictionary indexer is used rather than TryGetValue, so a key that is not in the
        // table throws KeyNotFoundException instead of returning a blank or fallback sentence. A
        // null key throws as well. Language selection is delegated entirely to the Sentence's In
        // method.
        var text = All[key].In(language);
        // With no arguments the text is returned untouched, so its braces are never parsed:
        // Get("status.settings", lang) returns the sentence with a literal {0} in it. With
        // arguments, formatting uses the invariant culture whatever the client's language is, so a
        // value such as 1234.5 comes out as "1234.5", not "1234,5". Passing fewer values than the
        // sentence's highest placeholder needs makes string.Format throw FormatException; extra
        // values are ignored.
        return args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args);
    }

    /// <summary>
    /// Ordinal comparison makes lookups exact and case-sensitive, so "Site.notFound" does not find
    /// "site.notFound". The entries use index initializers, which call the indexer setter rather
    /// than Add. A key written twice therefore silently keeps its last sentence instead of failing
    /// at type initialization.
    /// </summary>
    private static readonly Dictionary<string, Sentence> All = new(StringComparer.Ordinal)
    {
        // ---- The operator's "is the chain working?" check, which names the setting to fix.
        ["status.connected"]  = new Sentence("Connected to renrelia-sites and renrelia-ai.",
                                             "Подключено к renrelia-sites и renrelia-ai.",
                                             "Միացված է renrelia-sites-ին և renrelia-ai-ին։"),
        ["status.settings"]   = new Sentence("Setting \"{0}\" is missing or invalid.",
                                             "Настройка «{0}» не задана или неверна.",
                                             "«{0}» կարգավորումը բացակայում է կամ սխալ է։"),
        ["status.refused"]    = new Sentence("Key refused by {0}.", "{0} не принимает ключ.", "{0}-ն չի ընդունում բանալին։"),
        ["status.unreachable"] = new Sentence("{0} is not reachable.", "{0} недоступен.", "{0}-ն հասանելի չէ։"),
        ["status.failed"]      = new Sentence("{0} answered with an error.", "{0} ответил ошибкой.", "{0}-ն պատասխանեց սխալով։"),

        // ---- The client's everyday errors. Each names the client's next step.
        ["plugin.notConfigured"] = new Sentence("The site builder is not configured yet.",
                                                "Конструктор сайтов ещё не настроен.",
                                                "Կայքերի կառուցիչը դեռ կարգավորված չէ։"),
        ["site.notFound"]  = new Sentence("No such site.", "Такого сайта нет.", "Այդպիսի կայք չկա։"),
        ["site.suspended"] = new Sentence("Your hosting is suspended; the AI site builder is available again once it is active.",
                                          "Ваш хостинг приостановлен; конструктор сайтов снова будет доступен, когда он станет активным.",
                                          "Ձեր հոսթինգը կասեցված է. ԱԲ կայքերի կառուցիչը կրկին հասանելի կլինի, երբ այն ակտիվ լինի։"),
        ["site.unavailable"] = new Sentence("The site builder is not available right now. Please try again shortly.",
                                            "Конструктор сайтов сейчас недоступен. Попробуйте чуть позже.",
                                            "Կայքերի կառուցիչը հիմա հասանելի չէ։ Խնդրում ենք փորձել քիչ անց։"),
        ["preview.notReady"] = new Sentence("The preview is not ready to open yet.",
                                            "Предпросмотр пока нельзя открыть.",
                                            "Նախադիտումը դեռ հնարավոր չէ բացել։"),

        // ---- Creating the site: the names the client types, and what can go wrong with them.
        ["create.badBody"] = new Sentence("Send a site name and an address name.",
                                          "Укажите название сайта и имя адреса.",
                                          "Նշեք կայքի անունը և հասցեի անունը։"),
        ["create.badName"] = new Sentence("The site name must be 1 to {0} characters.",
                                          "Название сайта должно быть от 1 до {0} символов.",
                                          "Կայքի անունը պետք է լինի 1-ից {0} նիշ։"),
        ["create.badSlug"] = new Sentence("The address name must be 3 to 30 lowercase letters, digits or dashes, not starting or ending with a dash.",
                                          "Имя адреса: от 3 до 30 строчных букв, цифр или дефисов, без дефиса в начале и в конце.",
                                          "Հասցեի անունը՝ 3-ից 30 փոքրատառ, թվանշան կամ գծիկ, առանց գծիկի սկզբում և վերջում։"),
        ["create.exists"]       = new Sentence("This hosting already has its site.", "У этого хостинга уже есть сайт.", "Այս հոսթինգն արդեն ունի իր կայքը։"),
        ["create.noDomain"]     = new Sentence("Your hosting has no domain yet, so the site cannot be created.",
                                               "У вашего хостинга пока нет домена, поэтому сайт нельзя создать.",
                                               "Ձեր հոսթինգը դեռ տիրույթ չունի, ուստի կայքը չի կարող ստեղծվել։"),
        ["create.noHosting"]    = new Sentence("Your hosting cannot take the AI site: it does not offer SSH access, websites and databases together. Please contact support.",
                                               "Ваш хостинг не может принять ИИ-сайт: на нём нет одновременно SSH-доступа, сайтов и баз данных. Обратитесь в поддержку.",
                                               "Ձեր հոսթինգը չի կարող ընդունել ԱԲ կայքը. դրա վրա միաժամանակ չկան SSH մուտք, կայքեր և տվյալների բազաներ։ Դիմեք աջակցության։"),
        ["create.noPhp"]        = new Sentence("Your hosting offers no PHP {0} or newer, which the site needs.",
                                               "Ваш хостинг не предлагает PHP {0} или новее, а он нужен сайту.",
                                               "Ձեր հոսթինգը չի առաջարկում PHP {0} կամ ավելի նոր տարբերակ, որն անհրաժեշտ է կայքին։"),
        ["create.hostNotAllowed"] = new Sentence("This hosting service is not set up for AI sites, so the site cannot be created on it. Please contact support.",
                                                 "Этот хостинг не подключён к ИИ-сайтам, поэтому сайт на нём создать нельзя. Обратитесь в поддержку.",
                                                 "Այս հոսթինգը միացված չէ ԱԲ կայքերին, ուստի դրա վրա կայք ստեղծել հնարավոր չէ։ Դիմեք աջակցության։"),
        ["create.hostNotFound"]  = new Sentence("The hosting service was not found.", "Хостинг не найден.", "Հոսթինգը չի գտնվել։"),
        ["create.hostUnavailable"] = new Sentence("The hosting service cannot take the site right now: it is not active or it lacks something the site needs.",
                                                  "Хостинг сейчас не может принять сайт: он не активен или на нём нет нужных возможностей.",
                                                  "Հոսթինգը հիմա չի կարող ընդունել կայքը. այն ակտիվ չէ կամ չունի անհրաժեշտ հնարավորությունները։"),
        ["create.hostLimitReached"] = new Sentence("The hosting service already has as many SSH keys or databases as allowed. Remove one in the hosting panel and try again.",
                                                   "У хостинга уже максимальное число SSH-ключей или баз данных. Удалите одну в панели хостинга и попробуйте снова.",
                                                   "Հոսթինգն արդեն ունի թույլատրված առավելագույն թվով SSH բանալիներ կամ տվյալների բազաներ։ Հեռացրեք մեկը հոսթինգի վահանակում և կրկին փորձեք։"),
        ["create.hostServerUnavailable"] = new Sentence("The hosting server did not answer. Please try again in a few minutes.",
                                                        "Сервер хостинга не ответил. Попробуйте снова через несколько минут.",
                                                        "Հոսթինգի սերվերը չպատասխանեց։ Կրկին փորձեք մի քանի րոպեից։"),
        ["create.hostInvalid"] = new Sentence("The hosting service could not set up the site's address. Please contact support.",
                                              "Хостинг не смог настроить адрес сайта. Обратитесь в поддержку.",
                                              "Հոսթինգը չկարողացավ կարգավորել կայքի հասցեն։ Դիմեք աջակցության։"),
        ["create.hostConflict"] = new Sentence("The site's address, or its preview address, already belongs to another website of your hosting account. Remove that website and try again.",
                                               "Адрес сайта или его предпросмотра уже принадлежит другому сайту вашего хостинга. Удалите тот сайт и попробуйте снова.",
                                               "Կայքի հասցեն կամ նրա նախադիտման հասցեն արդեն պատկանում է ձեր հոսթինգի մեկ այլ կայքի։ Հեռացրեք այդ կայքը և կրկին փորձեք։"),
        ["create.slugTaken"]  = new Sentence("That address name is taken; choose another.",
                                             "Это имя адреса занято, выберите другое.",
                                             "Այդ հասցեի անունը զբաղված է, ընտրեք այլ անուն։"),
        ["create.targetShared"] = new Sentence("That hosting account is already used by another site.",
                                               "Этот хостинг уже используется другим сайтом.",
                                               "Այդ հոսթինգն արդեն օգտագործվում է այլ կայքի կողմից։"),
        ["create.done"]       = new Sentence("Your site is created. Describe it to the AI on the Chat tab.",
                                             "Сайт создан. Опишите его ИИ на вкладке «Чат».",
                                             "Կայքը ստեղծված է։ Նկարագրեք այն ԱԲ-ին «Զրույց» ներդիրում։"),

        // ---- Site states.
        ["site.state.active"]   = new Sentence("Active", "Активен", "Ակտիվ"),
        ["site.state.none"]     = new Sentence("Not created yet", "Ещё не создан", "Դեռ ստեղծված չէ"),
        ["site.state.settingUp"] = new Sentence("Being set up", "Настраивается", "Կարգավորվում է"),

        // ---- Versions.
        ["versions.live"]    = new Sentence("Live", "Опубликована", "Հրապարակված"),
        ["versions.onPreview"] = new Sentence("On preview", "В предпросмотре", "Նախադիտման մեջ"),
        ["versions.state.draft"]   = new Sentence("Draft", "Черновик", "Սևագիր"),
        ["versions.state.checking"] = new Sentence("Checking", "Проверяется", "Ստուգվում է"),
        ["versions.state.checked"] = new Sentence("Checked", "Проверена", "Ստուգված է"),
        ["versions.state.failed"]  = new Sentence("Failed", "Ошибка", "Ձախողված"),
        ["versions.state.building"] = new Sentence("Building", "Собирается", "Կառուցվում է"),
        ["versions.state.built"]   = new Sentence("Built", "Собрана", "Կառուցված է"),

        // ---- Publishing.
        ["publish.started"]   = new Sentence("Version {0} is being published to your live site.",
                                             "Версия {0} публикуется на рабочий сайт.",
                                             "{0} տարբերակը հրապարակվում է ձեր գործող կայքում։"),
        ["publish.stale"]     = new Sentence("The version on this button is no longer the one on your preview, so nothing was published. Check the new version and publish again.",
                                             "Версия на этой кнопке уже не та, что в предпросмотре, поэтому ничего не опубликовано. Проверьте новую версию и опубликуйте снова.",
                                             "Այս կոճակի տարբերակն այլևս նախադիտման տարբերակը չէ, ուստի ոչինչ չի հրապարակվել։ Ստուգեք նոր տարբերակը և կրկին հրապարակեք։"),
        ["publish.nothingOnPreview"] = new Sentence("Nothing is on the preview yet; ask the AI for a change first.",
                                                    "В предпросмотре пока ничего нет; сначала попросите ИИ что-нибудь изменить.",
                                                    "Նախադիտման մեջ դեռ ոչինչ չկա. նախ խնդրեք ԱԲ-ին ինչ-որ բան փոխել։"),
        ["publish.inProgress"] = new Sentence("A publish is already running; wait for it to finish.",
                                              "Публикация уже идёт; дождитесь её окончания.",
                                              "Հրապարակումն արդեն ընթանում է. սպասեք դրա ավարտին։"),
        ["publish.needsApproval"] = new Sentence("This version changes the database in a way that needs approval before it can be published.",
                                                 "Эта версия меняет базу данных так, что перед публикацией нужно одобрение.",
                                                 "Այս տարբերակը փոխում է տվյալների բազան այնպես, որ հրապարակելուց առաջ պահանջվում է հաստատում։"),
        ["publish.notReady"]  = new Sentence("This version is not ready to be published yet.",
                                             "Эта версия ещё не готова к публикации.",
                                             "Այս տարբերակը դեռ պատրաստ չէ հրապարակման։"),

        // ---- The chat.
        ["chat.badMessage"]   = new Sentence("Write a message of up to {0} characters.",
                                             "Напишите сообщение длиной до {0} символов.",
                                             "Գրեք մինչև {0} նիշ հաղորդագրություն։"),
        ["chat.noSite"]       = new Sentence("Create your site first.", "Сначала создайте сайт.", "Նախ ստեղծեք կայքը։"),
        ["chat.orderCredits"] = new Sentence("The AI needs AI credits. Order them: {0}",
                                             "Для работы ИИ нужны кредиты ИИ. Закажите их: {0}",
                                             "ԱԲ-ի համար անհրաժեշտ են ԱԲ կրեդիտներ։ Պատվիրեք դրանք՝ {0}"),
        ["chat.noCredits"]    = new Sentence("Not enough AI credits for this request.",
                                             "Недостаточно кредитов ИИ для этого запроса.",
                                             "Այս հարցման համար ԱԲ կրեդիտները բավարար չեն։"),
        ["chat.paused"]       = new Sentence("The AI is paused because the AI credits renewal is unpaid.",
                                             "ИИ приостановлен: продление кредитов ИИ не оплачено.",
                                             "ԱԲ-ն դադարեցված է, քանի որ ԱԲ կրեդիտների երկարաձգումը վճարված չէ։"),
        ["chat.rateLimited"]  = new Sentence("The AI has reached its usage limit for the moment. Please try again in a few minutes.",
                                             "ИИ временно достиг лимита запросов. Попробуйте через несколько минут.",
                                             "ԱԲ-ն ժամանակավորապես հասել է հարցումների սահմանաչափին։ Խնդրում ենք փորձել մի քանի րոպեից։"),
        ["chat.oneAtATime"]    = new Sentence("The AI is still working on your previous message; wait for it to finish.",
                                              "ИИ ещё работает над предыдущим сообщением; дождитесь окончания.",
                                              "ԱԲ-ն դեռ աշխատում է նախորդ հաղորդագրության վրա. սպասեք դրա ավարտին։"),
        ["chat.unavailable"]   = new Sentence("The AI service is temporarily unavailable. Please try again shortly.",
                                              "Сервис ИИ временно недоступен. Попробуйте чуть позже.",
                                              "ԱԲ ծառայությունը ժամանակավորապես հասանելի չէ։ Խնդրում ենք փորձել քիչ անց։"),
        ["chat.timeout"]       = new Sentence("The AI took too long to answer. Please try again.",
                                              "ИИ отвечал слишком долго. Попробуйте ещё раз.",
                                              "ԱԲ-ն չափազանց երկար էր պատասխանում։ Խնդրում ենք կրկին փորձել։"),
        ["chat.adminIssue"]    = new Sentence("The AI is temporarily unavailable. We have been notified and are fixing it.",
                                              "ИИ временно недоступен. Мы уже уведомлены и исправляем это.",
                                              "ԱԲ-ն ժամանակավորապես հասանելի չէ։ Մենք արդեն տեղեկացված ենք և շտկում ենք խնդիրը։"),
        ["chat.failed"]        = new Sentence("The AI could not finish this request. Please try again.",
                                              "ИИ не смог выполнить запрос. Попробуйте ещё раз.",
                                              "ԱԲ-ն չկարողացավ ավարտել հարցումը։ Խնդրում ենք կրկին փորձել։"),
        ["chat.newConversationNext"] = new Sentence("The AI got stuck; your next message starts a new conversation.",
                                                    "ИИ зашёл в тупик; следующее сообщение начнёт новый разговор.",
                                                    "ԱԲ-ն խճճվեց. ձեր հաջորդ հաղորդագրությունը կսկսի նոր զրույց։"),
        ["chat.creditsLeft"]  = new Sentence("AI credits left: {0}", "Осталось кредитов ИИ: {0}", "Մնացած ԱԲ կրեդիտներ՝ {0}"),
        ["chat.stillWorking"] = new Sentence("Still working on your last message. The answer shows here when it is ready.",
                                             "ИИ ещё работает над вашим последним сообщением. Ответ появится здесь, когда будет готов.",
                                             "ԱԲ-ն դեռ աշխատում է ձեր վերջին հաղորդագրության վրա։ Պատասխանը կհայտնվի այստեղ, երբ պատրաստ լինի։"),
        ["chat.reset"]        = new Sentence("A new conversation starts with your next message.",
                                             "Новый разговор начнётся со следующего сообщения.",
                                             "Նոր զրույցը կսկսվի ձեր հաջորդ հաղորդագրությամբ։"),

        // The work feed's labels.
        ["tool.reading"]  = new Sentence("Reading your site…", "Читаю сайт…", "Կարդում եմ կայքը…"),
        ["tool.writing"]  = new Sentence("Editing your site…", "Редактирую сайт…", "Խմբագրում եմ կայքը…"),
        ["tool.saving"]   = new Sentence("Saving a new version…", "Сохраняю новую версию…", "Պահպանում եմ նոր տարբերակը…"),
        ["tool.checking"] = new Sentence("Checking the new version…", "Проверяю новую версию…", "Ստուգում եմ նոր տարբերակը…"),
        ["tool.deploying"] = new Sentence("Putting it on your preview…", "Выкладываю в предпросмотр…", "Տեղադրում եմ նախադիտման մեջ…"),
        ["tool.working"]  = new Sentence("Working on your site…", "Работаю над сайтом…", "Աշխատում եմ կայքի վրա…"),
        ["tool.failed"]   = new Sentence("A step did not work; the AI tries another way.",
                                         "Шаг не удался; ИИ попробует иначе.",
                                         "Քայլը չստացվեց. ԱԲ-ն կփորձի այլ կերպ։"),

        // Where the page sits, and the result card of a turn.
        ["state.none"]      = new Sentence("No site yet", "Сайта ещё нет", "Կայք դեռ չկա"),
        ["state.live"]      = new Sentence("Live: version {0}", "Опубликована версия {0}", "Հրապարակված է {0} տարբերակը"),
        ["state.noLive"]    = new Sentence("Not published yet", "Ещё не опубликован", "Դեռ հրապարակված չէ"),
        ["state.ready"]     = new Sentence("Ready to publish: version {0}", "Готова к публикации версия {0}", "Հրապարակման պատրաստ է {0} տարբերակը"),
        ["state.credits"]   = new Sentence("{0} AI credits", "Кредитов ИИ: {0}", "ԱԲ կրեդիտներ՝ {0}"),
        ["state.publish"]   = new Sentence("Publish version {0}", "Опубликовать версию {0}", "Հրապարակել {0} տարբերակը"),
        ["note.live"]       = new Sentence("Live, version {0}", "Опубликовано, версия {0}", "Հրապարակված է, {0} տարբերակ"),
        ["result.charged"]   = new Sentence("{0} credits charged.", "Списано кредитов: {0}.", "Գանձվել է {0} կրեդիտ։"),
        ["result.retry"]     = new Sentence("Try again", "Попробовать снова", "Կրկին փորձել"),
        ["checks.summary"]   = new Sentence("Checks passed: {0} of {1}", "Проверок пройдено: {0} из {1}", "Անցած ստուգումներ՝ {0}-ը {1}-ից"),
        ["undo.nothing"]     = new Sentence("There is no earlier version to go back to.", "Нет более ранней версии, к которой можно вернуться.", "Վերադառնալու ավելի վաղ տարբերակ չկա։"),
        ["undo.stale"]       = new Sentence("Your preview has moved on from this change, so nothing was undone. Check what it shows now.",
                                            "Предпросмотр уже ушёл дальше этого изменения, поэтому ничего не отменено. Проверьте, что он показывает сейчас.",
                                            "Նախադիտումն արդեն առաջ է գնացել այս փոփոխությունից, ուստի ոչինչ չի չեղարկվել։ Ստուգեք, թե հիմա ինչ է այն ցույց տալիս։"),
        ["undo.started"]     = new Sentence("Your preview is going back to the previous version.",
                                            "Предпросмотр возвращается к предыдущей версии.",
                                            "Նախադիտումը վերադառնում է նախորդ տարբերակին։"),
        ["result.reason.siteData"] = new Sentence("The page data was not valid.", "Данные страницы оказались неверными.", "Էջի տվյալները վավեր չէին։"),
        ["result.reason.code"]     = new Sentence("The site's code has an error.", "В коде сайта есть ошибка.", "Կայքի կոդում սխալ կա։"),
        ["result.reason.tests"]    = new Sentence("The site's automatic tests did not pass.", "Автоматические тесты сайта не пройдены.", "Կայքի ավտոմատ թեստերը չանցան։"),
        ["result.reason.policy"]   = new Sentence("The change touched something the AI may not change.", "Изменение затронуло то, что ИИ менять нельзя.", "Փոփոխությունը դիպավ մի բանի, որը ԱԲ-ն չի կարող փոխել։"),
        ["result.reason.other"]    = new Sentence("The version did not pass its checks.", "Версия не прошла проверки.", "Տարբերակը չանցավ ստուգումները։"),
        ["result.unchanged"]     = new Sentence("Your preview and live site did not change.",
                                                "Предпросмотр и рабочий сайт не изменились.",
                                                "Նախադիտումը և գործող կայքը չեն փոխվել։"),
        ["result.failedTitle"]   = new Sentence("Version {0} was not applied", "Версия {0} не применена", "{0} տարբերակը չկիրառվեց"),
        ["result.pendingTitle"]  = new Sentence("Version {0} is not on the preview", "Версии {0} нет в предпросмотре", "{0} տարբերակը նախադիտման մեջ չէ"),
        ["result.pendingText"]   = new Sentence("It was saved but did not reach your preview. Your live site did not change.",
                                                "Она сохранена, но не попала в предпросмотр. Рабочий сайт не изменился.",
                                                "Այն պահպանվել է, բայց չի հասել նախադիտմանը։ Գործող կայքը չի փոխվել։"),
        ["result.noLive"]       = new Sentence("Nothing is published yet.", "Пока ничего не опубликовано.", "Դեռ ոչինչ հրապարակված չէ։"),
        ["result.stillLive"]    = new Sentence("Your live site still shows version {0}.", "На рабочем сайте пока версия {0}.", "Գործող կայքը դեռ ցույց է տալիս {0} տարբերակը։"),
        ["result.readyTitle"]  = new Sentence("Version {0} is ready to review", "Версия {0} готова к просмотру", "{0} տարբերակը պատրաստ է դիտման"),
        ["result.unknownTitle"] = new Sentence("Could not read the result", "Не удалось узнать результат", "Չհաջողվեց իմանալ արդյունքը"),
        ["result.unknownText"] = new Sentence("See the Versions tab for what happened to this change.",
                                              "Что стало с этим изменением, смотрите на вкладке «Версии».",
                                              "Այս փոփոխության արդյունքը տեսեք «Տարբերակներ» ներդիրում։"),
        ["result.publishConfirm"] = new Sentence("Publish the version on your preview to your live site?",
                                                 "Опубликовать версию из предпросмотра на рабочий сайт?",
                                                 "Հրապարակե՞լ նախադիտման տարբերակը գործող կայքում։"),
        ["result.undo"]          = new Sentence("Undo this change", "Отменить это изменение", "Չեղարկել այս փոփոխությունը"),
        ["result.undoConfirm"]   = new Sentence("Put the previous version back on your preview?",
                                                "Вернуть предыдущую версию в предпросмотр?",
                                                "Վերադարձնե՞լ նախորդ տարբերակը նախադիտմանը։"),

        // The failure sentences and the done checkpoints of the work feed.
        ["tool.checksFailed"] = new Sentence("The checks did not pass", "Проверки не пройдены", "Ստուգումները չանցան"),
        ["tool.deployFailed"] = new Sentence("Could not put it on your preview", "Не удалось выложить в предпросмотр", "Չհաջողվեց տեղադրել նախադիտման մեջ"),
        ["tool.readingDone"]  = new Sentence("Read your site", "Сайт прочитан", "Կայքը կարդացված է"),
        ["tool.writingDone"]  = new Sentence("Edited your site", "Сайт отредактирован", "Կայքը խմբագրված է"),
        ["tool.savingDone"]   = new Sentence("Saved a new version", "Новая версия сохранена", "Նոր տարբերակը պահպանված է"),
        ["tool.checkingDone"] = new Sentence("Ran the checks", "Проверки выполнены", "Ստուգումները կատարված են"),
        ["tool.deployingDone"] = new Sentence("Put it on your preview", "Выложено в предпросмотр", "Տեղադրված է նախադիտման մեջ"),
        ["tool.workingDone"]  = new Sentence("Worked on your site", "Работа над сайтом выполнена", "Կայքի վրա աշխատանքը կատարված է"),

        // ---- The operator's tab.
        ["admin.serviceUnbound"]  = new Sentence("The host does not tell the plugin whose service this is yet, so its site cannot be shown here. The client sees it in their own panel.",
                                                 "Хостинг пока не сообщает плагину, чья это услуга, поэтому её сайт здесь не показать. Клиент видит его в своей панели.",
                                                 "Հոսթինգը դեռ չի հայտնում պլագինին, թե ում ծառայությունն է սա, ուստի դրա կայքը այստեղ ցույց տալ հնարավոր չէ։ Հաճախորդը այն տեսնում է իր վահանակում։"),
        ["admin.keysConfigured"]  = new Sentence("Both keys are configured.", "Оба ключа заданы.", "Երկու բանալիներն էլ կարգավորված են։"),
        ["admin.products"]  = new Sentence("live {0} · credits {1} / {2}", "рабочий {0} · кредиты {1} / {2}", "աշխատող {0} · կրեդիտներ {1} / {2}"),
        ["admin.versionUnknown"] = new Sentence("unknown", "неизвестна", "անհայտ"),
    };
}
