/*
 * Carries one message for the client: its sender, its GiftType and an IGiftData payload, all fixed
 * by the constructor and exposed read-only, plus a Synopsis line built from the type and sender.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A message to be addressed to the client. 
    /// </summary>
    [Serializable]
    public class Gift
    {
        String from;
        GiftType giftType;
        IGiftData giftData;

        public Gift( string from, GiftType gift_type, IGiftData gift_data )
        {
            this.from = from;
            this.giftType = gift_type;
            this.giftData = gift_data;            
        }

        public string From
        {
            get { return from;  }
        }

        public GiftType GiftType
        {
            get { return giftType; }
        }

        public IGiftData GiftData
        {
            get { return giftData; }
        }

        /// <summary>
        /// Picks a phrase by GiftType and inserts the sender, e.g. a Text gift from 'desk' yields
        /// Text message from 'desk'; any type other than Email, Text or Voice throws
        /// NotImplementedException instead of returning text.
        /// </summary>
        public string Synopsis
        {
            get
            {
                switch (giftType)
                {
                    case GiftType.Email:
                        return string.Format("Email from '{0}'", from);
                    case GiftType.Text:
                        return string.Format("Text message from '{0}'", from);
                    case GiftType.Voice:
                        return string.Format("Voice message from '{0}'", from);
                    default:
                        throw new NotImplementedException("Unknown gift type: " + giftType);
                }
            }
        }
    }
}
