/*
 * Pairs display text with any object value; IUserInteractionService.Selector takes a list of
 * these.
 */
namespace NativeServices.Abstractions.Models
{
    public class SelectorItem
    {
        public string Text { get; set; }
        public object Value { get; set; }
    }
}
