/*
 * Picks the translator for a playitem by the playitem's runtime type and hands the call on to it.
 * The static constructor builds the lookup table once, before first use, and after that it is only
 * read. Translate adds no logic of its own: it finds the translator and passes every argument
 * through unchanged. A playitem type with no registered translator makes Translate throw
 * NotImplementedException.
 */
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;

using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZennoLix.Sign.Translator
{
    class PlayitemTranslatorManager
    {
        #region Singleton

        /// <summary>
        /// Protected, so outside code uses only the static members; only a derived class can create
        /// an instance.
        /// </summary>
        protected PlayitemTranslatorManager() { }

        #endregion

        #region Fields

        /// <summary>
        /// Keyed by each translator's PlayItemType; the static constructor fills it and nothing
        /// changes it afterwards.
        /// </summary>
        private static Dictionary<Type, IPlayitemTranslator> s_translator;

        #endregion

        #region Interface

        static PlayitemTranslatorManager()
        {
            s_translator = new Dictionary<Type, IPlayitemTranslator>();
            _add_translator(new Item.ImageTranslator());
            _add_translator(new Item.VideoTranslator());
            _add_translator(new Item.VideoInTranslator());
            _add_translator(new Item.AudioTranslator());
            _add_translator(new Item.PowerPointTranslator());
            _add_translator(new Item.WidgetTranslator());
            _add_translator(new Item.TickerTranslator());
        }

        private static void _add_translator(IPlayitemTranslator trans)
        {
            // Uses indexer assignment rather than Add, so a later translator with the same
            // PlayItemType replaces the earlier one instead of throwing.
            s_translator[trans.PlayItemType] = trans;
        }

        public static PlayitemTranslateResult Translate(Playitem playitem,
                                                        Rectangle elementPos,
                                                        string regionID,
                                                        GetWellNameCallback wellname,
                                                        int playloopItemCount,
                                                        TemplateSpecialType templateSpecialType = TemplateSpecialType.None)
        {
            IPlayitemTranslator trans;
            // The lookup matches the exact runtime type, so a subclass of a registered playitem
            // type finds no translator unless it is registered itself; a null playitem throws
            // NullReferenceException here.
            if( ! s_translator.TryGetValue(playitem.GetType(), out trans) )
            {
                throw new NotImplementedException();
            }

            return trans.Translate(playitem, elementPos, regionID, wellname, playloopItemCount, templateSpecialType);
        }

        #endregion
    }
}
