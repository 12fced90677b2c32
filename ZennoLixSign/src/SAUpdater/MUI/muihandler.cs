/*
 * Returns display text for update-related UI messages in the current user interface language.
 * GetMUIWording picks a language-specific lookup from the parent of the current UI culture, and
 * each lookup maps a Messages value to a fixed string in that language. The lookups share no state
 * and read nothing but their arguments, so calls can come in any order, and each result reflects
 * the UI culture at the moment of that call. A language without its own lookup gets English text.
 * A message that a lookup does not list gets the literal "Not Defined".
 */
using System;

namespace SAUpdater.MUI
{
    class MUIHandler
    {
        /// <summary>
        /// The culture is read again on every call and nothing is cached, so changing
        /// CurrentUICulture between calls changes the text that later calls return.
        /// </summary>
        public static string GetMUIWording(Messages msg, string parameter = null)
        {
            // The switch key is the parent culture's name, lowercased. A specific culture such as
            // de-AT has the parent de and yields German, and en-GB has the parent en and yields
            // English. A UI culture that is itself neutral, such as plain de, has the invariant
            // culture as its parent, whose name is empty, so it falls through to the English
            // default.
            switch (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToLower())
            {
                case "en":
                    return GetENWording(msg, parameter);
                case "nl":
                    return GetNLWording(msg, parameter);
                case "de":
                    return GetDEWording(msg, parameter);
                case "es":
                    return GetESWording(msg, parameter);
                case "fr":
                    return GetFRWording(msg, parameter);
                case "ja":
                    return GetJAWording(msg, parameter);
                case "pt":
                    return GetPTWording(msg, parameter);
                // Chinese is keyed on the neutral names zh-CHS and zh-CHT, lowercased. Simplified
                // or Traditional text appears only when the parent culture reports exactly one of
                // these names. Any other Chinese parent name, such as zh-Hans or zh-Hant, reaches
                // the English default.
                case "zh-chs":
                    return GetSCWording(msg, parameter);
                case "zh-cht":
                    return GetTCWording(msg, parameter);
                // Covers every language without its own lookup, including the empty name of the
                // invariant culture.
                default:
                    return GetENWording(msg, parameter);
            }
        }
        /// <summary>
        /// English table, also used as the fallback language. Each of the nine lookups lists the
        /// same eight Messages values, so a new value needs a case in all nine methods, or that
        /// language shows Not Defined.
        /// </summary>
        private static string GetENWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {
                // This text is the initial prompt that DownloadDialog.Create puts in the window.
                case Messages.UpdateFoundMessage:
                    return "An updated version is available. Would you like to update?";
                case Messages.UpdateAvailableMessage:
                    return "Updates available.";
                case Messages.UpdateUnAvailableMessage:
                    return "No update available.";
                case Messages.UpdateWaitMessage:
                    return "Downloading...Please wait!";
                case Messages.UpdateLinkMessage:
                    return "A new version is available. Please go to following link to get it.";
                case Messages.Cancel:
                    return "Cancel";
                case Messages.Download:
                    return "Download";
                // The trailing colon and space leave room for text placed directly after this
                // label.
                case Messages.NewVersion:
                    return "New version : ";
                // Reached for any Messages value not listed above; the same English literal
                // appears in every table, so this fallback is not localized.
                default:
                    return "Not Defined";
            }
        }
        /// <summary>
        /// Dutch table, chosen when the parent culture is nl.
        /// </summary>
        private static string GetNLWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {
                case Messages.UpdateFoundMessage:
                    return "Een geupdate versie is beschikbaar. Wilt u updaten?";
                case Messages.UpdateAvailableMessage:
                    return "Updates zijn beschikbaar";
                case Messages.UpdateUnAvailableMessage:
                    return "Geen update beschikbaar.";
                case Messages.UpdateWaitMessage:
                    return "Downloaden…Even wachten!";
                case Messages.UpdateLinkMessage:
                    return "Een nieuwe versie is beschikbaar. Ga naar de volgende link en haal hem op.";
                case Messages.Cancel:
                    return "Annuleer";
                case Messages.Download:
                    return "Downloaden";
                case Messages.NewVersion:
                    return "Nieuwe versie : ";
                default:
                    return "Not Defined";
            }
        }
        /// <summary>
        /// German table, chosen when the parent culture is de.
        /// </summary>
        private static string GetDEWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {
                case Messages.UpdateFoundMessage:
                    return "Eine aktualisierte Version steht zu Verfügung. Möchten Sie aktualisieren?";
                case Messages.UpdateAvailableMessage:
                    return "Aktualisierungen verfügbar";
                case Messages.UpdateUnAvailableMessage:
                    return "Keine Aktualisierung verfügbar.";
                case Messages.UpdateWaitMessage:
                    return "Download läuft...Bitte warten!";
                case Messages.UpdateLinkMessage:
                    return "Eine neue Version ist verfügbar. Bitte zum folgenden Link gehen, um sie zu erhalten. ";
                case Messages.Cancel:
                    return "Abbrechen";
                case Messages.Download:
                    return "Herunterladen";
                case Messages.NewVersion:
                    return "Neue Version : ";
                default:
                    return "Not Defined";
            }
        }
        /// <summary>
        /// Spanish table, chosen when the parent culture is es.
        /// </summary>
        private static string GetESWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {
                case Messages.UpdateFoundMessage:
                    return "Una versión actualizada está disponible. ¿Quieres actualizar?";
                case Messages.UpdateAvailableMessage:
                    return "Actualizaciones disponibles";
                case Messages.UpdateUnAvailableMessage:
                    return "No hay actualizaciones disponibles.";
                case Messages.UpdateWaitMessage:
                    return "Descargando...Por favor esperar!";
                case Messages.UpdateLinkMessage:
                    return "Una nueva versión está disponible. Por favor, vaya al siguiente enlace para obtenerla.";
                case Messages.Cancel:
                    return "Cancelar";
                case Messages.Download:
                    return "Descargar";
                case Messages.NewVersion:
                    return "Nueva versión : ";
                default:
                    return "Not Defined";
            }
        }
        /// <summary>
        /// French table, chosen when the parent culture is fr.
        /// </summary>
        private static string GetFRWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {
                case Messages.UpdateFoundMessage:
                    return "Une version actualisée est disponible. Voulez-vous mettre à jour\u00A0?";
                case Messages.UpdateAvailableMessage:
                    return "Mises à jour disponibles";
                case Messages.UpdateUnAvailableMessage:
                    return "Pas de mise à jour disponible.";
                case Messages.UpdateWaitMessage:
                    return "Téléchargement en cours…Veuillez patienter!";
                case Messages.UpdateLinkMessage:
                    return "Une nouvelle version est disponible. Veuillez aller sur le lien suivant pour l'obtenir.";
                case Messages.Cancel:
                    return "Annuler";
                case Messages.Download:
                    return "Télécharger";
                case Messages.NewVersion:
                    return "Nouvelle version : ";
                default:
                    return "Not Defined";
            }
        }
        /// <summary>
        /// Japanese table, chosen when the parent culture is ja.
        /// </summary>
        private static string GetJAWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {
                case Messages.UpdateFoundMessage:
                    return "新しいバージョンのソフトウェアがありますが、更新しますか？";
                case Messages.UpdateAvailableMessage:
                    return "ソフトウェアの更新があります";
                case Messages.UpdateUnAvailableMessage:
                    return "アップデートはありません。";
                case Messages.UpdateWaitMessage:
                    return "ダウンロードしています…少々お待ちください!";
                case Messages.UpdateLinkMessage:
                    return "ソフトウェアのアップデートがあります。 下記のリンクからダウンロードしてください。";
                case Messages.Cancel:
                    return "取消";
                case Messages.Download:
                    return "ダウンロード";
                case Messages.NewVersion:
                    return "新しいバージョン : ";
                default:
                    return "Not Defined";
            }
        }
        /// <summary>
        /// Portuguese table, chosen when the parent culture is pt.
        /// </summary>
        private static string GetPTWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {
                case Messages.UpdateFoundMessage:
                    return "Uma versão atualizada está disponível. Quer atualizar?";
                case Messages.UpdateAvailableMessage:
                    return "Atualizações disponíveis";
                case Messages.UpdateUnAvailableMessage:
                    return "Não há atualizações disponíveis.";
                case Messages.UpdateWaitMessage:
                    return "A transferir…Por favor, aguarde";
                case Messages.UpdateLinkMessage:
                    return "A nova versão está disponível. Por favor, vá para o seguinte link para obtê-la.";
                case Messages.Cancel:
                    return "Cancelar";
                case Messages.Download:
                    return "Baixar";
                case Messages.NewVersion:
                    return "Nova Versão : ";
                default:
                    return "Not Defined";
            }
        }
        /// <summary>
        /// Simplified Chinese table, chosen when the parent culture name is zh-CHS.
        /// </summary>
        private static string GetSCWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {
                case Messages.UpdateFoundMessage:
                    return "有更新的版本可用。要进行更新吗？";
                case Messages.UpdateAvailableMessage:
                    return "有更新可用。";
                case Messages.UpdateUnAvailableMessage:
                    return "没有更新可用。";
                case Messages.UpdateWaitMessage:
                    return "正在下载…请等候!";
                case Messages.UpdateLinkMessage:
                    return "有新的版本可用。请用下列连结来取得。";
                case Messages.Cancel:
                    return "取消";
                case Messages.Download:
                    return "下载";
                case Messages.NewVersion:
                    return "新版本 : ";
                default:
                    return "Not Defined";
            }
        }
        /// <summary>
        /// Traditional Chinese table, chosen when the parent culture name is zh-CHT.
        /// </summary>
        private static string GetTCWording(Messages msg, string parameter = null)
        {
            switch (msg)
            {
                case Messages.UpdateFoundMessage:
                    return "有新版的軟體,是否要更新?";
                case Messages.UpdateAvailableMessage:
                    return "有可用更新";
                case Messages.UpdateUnAvailableMessage:
                    return "無可用更新";
                case Messages.UpdateWaitMessage:
                    return "下載中…請稍後!";
                case Messages.UpdateLinkMessage:
                    return "有新版的軟體,請至以下連結下載.";
                case Messages.Cancel:
                    return "取消";
                case Messages.Download:
                    return "下載";
                case Messages.NewVersion:
                    return "新版本 : ";
                default:
                    return "Not Defined";
            }
        }

    }
}
