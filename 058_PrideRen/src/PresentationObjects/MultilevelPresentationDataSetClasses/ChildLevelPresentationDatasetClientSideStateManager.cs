using System;
using System.Globalization;
using AlfaCore.AlfaDataSetImplementation;
using PrideRen.PresentationDataSet;

namespace PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;

/// <summary>
/// Implements <see cref="IDatasetClientSideSettingsManager"/> over the parent
/// <see cref="PresentationDatasetClientSideStateManager"/> acting as a delegate to the parent managers methods
/// but appropriately wrapping <see cref="DatasetClientSideStateInternal"/>
/// but each "state level" in the "nested" "double and triple and etc level structures into <see cref="DatasetClientSideStateInternal.ChildLevelsClientSideStates"/>.
/// </summary>
internal class ChildLevelPresentationDatasetClientSideStateManager
  : IDatasetClientSideSettingsManager
{
  private readonly IDatasetClientSideSettingsManager? _parentManager;
  /// <summary>
  /// Level 1 maps to array index 0.
  /// </summary>
  private readonly int _thisLevel; // number of levels below this level (can be 1, 2, or 3)
  private readonly int _maxNumberOfLevels; // number of levels in all three, max is 4 including the root presentation dataset

  internal ChildLevelPresentationDatasetClientSideStateManager(
    IDatasetClientSideSettingsManager? parentManager,
    int thisManagerLevel, 
    int maxNumberOfLevels
  ) {
    _parentManager = parentManager;
    _thisLevel = thisManagerLevel;
    _maxNumberOfLevels = maxNumberOfLevels;
  }
  
  public DatasetClientSideStateInternal? GetClientSideState(int iCulture)
  {
    var wholeDSState = _parentManager.GetClientSideState(iCulture);
    if (wholeDSState == null)
    {
      return null;
    }
    var childLevelsStates = wholeDSState.ChildLevelsClientSideStates;
    // A shorter or absent array means this level was never saved, so null is returned rather than
    // an index error.
    if (childLevelsStates == null || childLevelsStates.Length < _thisLevel)
    {
      return null;
    }

    return childLevelsStates[_thisLevel - 1]; // arrays are 0-indexed thats why -1
  }
  
  public void SaveClientSideState(DatasetClientSideStateInternal? clientSideState)
  {
    var currentCultureLCID = CultureInfo.CurrentCulture.LCID;

    if (clientSideState == null)
    {
      clientSideState = new DatasetClientSideStateInternal()
      {
        UICulture = currentCultureLCID
      };
    }

    // Reads the parent state in the culture of the incoming state, falling back to the current
    // culture, so both are stored together.
    var wholeDSState = _parentManager.GetClientSideState(clientSideState.UICulture ?? currentCultureLCID);
    
    if (wholeDSState == null)
    {
      // Without an existing parent state a new one is created for this culture.
      wholeDSState = new DatasetClientSideStateInternal()
      {
        UICulture = clientSideState.UICulture ?? currentCultureLCID
      };
    }

    var childLevelsStates = wholeDSState.ChildLevelsClientSideStates;
    if (childLevelsStates == null)
    {
      // The array is sized to the maximum level count so any level can be written; Array.Resize
      // keeps existing entries.
      childLevelsStates = new DatasetClientSideStateInternal[_maxNumberOfLevels];
      wholeDSState.ChildLevelsClientSideStates = childLevelsStates;
    } else if (childLevelsStates.Length < _maxNumberOfLevels)
    {
      Array.Resize(ref childLevelsStates, _maxNumberOfLevels);
      wholeDSState.ChildLevelsClientSideStates = childLevelsStates;
    }
    
    childLevelsStates[_thisLevel - 1] = clientSideState; // arrays are 0-indexed thats why -1

    // The whole parent state is written back, because the child state is only stored inside it.
    _parentManager.SaveClientSideState(wholeDSState);
  }
}
