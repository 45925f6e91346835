/*
 * User display data: user name, first and last name, an optional last login time, and profiles
 * that start as an empty array.
 */
using System;
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class UserDisplayDataModel
    {
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? LastLogin { get; set; }
        public IEnumerable<string> Profiles { get; set; } = new string[]{};
    }
}
