// Usings that the files of this part take for granted (written for implicit usings):
// the System namespaces and TypeConverter's nested StandardValuesCollection by its short name.
global using System;
global using System.Collections.Generic;
global using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;
