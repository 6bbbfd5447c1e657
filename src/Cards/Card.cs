/*
 * Plain data that CardView copies into labels and images once, in its constructor. Status picks
 * the colours, and changing a Card afterwards leaves a view already built unchanged.
 */
using System;
using Xamarin.Forms;

namespace Cards
{
    /// <summary>
    /// What a CardView shows.
    /// </summary>
    public class Card
    {
        public CardStatus Status { get; set; }
        public FormattedString Title { get; set; }
        public string Description { get; set; }
        public DateTime DueDate { get; set; }
        public int DurationInMinutes { get; set; }
        public string StatusMessage { get; set; }
        public string StatusMessageFileSource { get; set; }
        public string ActionMessage { get; set; }
        public string ActionMessageFileSource { get; set; }
    }
}
