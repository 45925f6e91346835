// Usings that the chat bot's facet search files take for granted (written for implicit usings):
// the System namespaces of the SDK's implicit set that they use.
global using System;
global using System.Collections.Generic;
global using System.Linq;
// Every Constants of this part's files is the chat bot's (bot responses, aspect and stereotype
// captions); QuanoLix declares another Constants that they do not use.
global using Constants = Briritor.Extensions.Core.ChatBot.Common.Constants;
