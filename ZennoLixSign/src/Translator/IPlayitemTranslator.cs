/*
 * Contract for translating one playitem type into a result for a region, with a callback that
 * turns a path into a name.
 */
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.Drawing;
using System.Windows.Shapes;
using System.Xml.Serialization;


namespace ZennoLix.Sign.Translator
{
    delegate String GetWellNameCallback(String path);

    interface IPlayitemTranslator
    {
        Type PlayItemType { get; }

        /// <summary>
        /// The default special type is None, which is 0x01, not zero.
        /// </summary>
        PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, String regionID, GetWellNameCallback wellname,int playloopItemCount,TemplateSpecialType templateSpecialType = TemplateSpecialType.None);
    }
}
