/*
 * Holds a business function's name and caption; the copy constructor copies both into a new
 * instance and throws if given null.
 */
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.Common.Models
{
    public class BusinessFunction : IEntity
    {
        public string Name { get; set; } 

        public string Caption { get; set; }  

        public BusinessFunction()
        {
        }

        public BusinessFunction(BusinessFunction bf)
        {
            Name = bf.Name;
            Caption = bf.Caption;
        }
    }
}
