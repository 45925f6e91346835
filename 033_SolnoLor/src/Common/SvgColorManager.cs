using System;
using System.Collections;
using System.Drawing;

namespace SolnoLor.Common{
  /*!
	 * @brief Възможните цветове за използване.
	 */
  public class SvgColorManager{
    /// <summary>
    /// The full palette is kept in one ordered list, in three per-group lists, and in a hash keyed
    /// by name. Each list has its own cursor for round-robin use.
    /// </summary>
    private Hashtable colorHash=new Hashtable();
		private System.Collections.ArrayList array=new System.Collections.ArrayList();
		private System.Collections.ArrayList array1=new System.Collections.ArrayList();
		private System.Collections.ArrayList array2=new System.Collections.ArrayList();
		private System.Collections.ArrayList array3=new System.Collections.ArrayList();
		private int pos=0;
		private int pos1=0;
		private int pos2=0;
		private int pos3=0;//!<Указател към интересната позиция в масива с цветовете.
    /*!
	* @brief Конструира нов екземпляр от тип SvgColorManager, като задава нужните цветове и групите им.
	 * @param void Празен конструктор.
	 */
    public SvgColorManager()
    {
			// Group 1 holds the light shades, and each entry has a fill and a darker second
			// colour.
			array.Add(new SvgColor("grey1","#e2e2e2","#b1b1b1",1));
			array.Add(new SvgColor("brown1","#dbc0b2","#b39685",1));
			array.Add(new SvgColor("yellow1","#fff9bf","#e3ce90",1));
			array.Add(new SvgColor("orange1","#fbcab3","#dd9c78",1));
			array.Add(new SvgColor("red1","#fcc4c9","#c897a0",1));
			array.Add(new SvgColor("pink1","#f2d9f1","#d0a9c2",1));
			array.Add(new SvgColor("purple1","#c1c9f3","#9aa1c1",1));
			array.Add(new SvgColor("blue1","#c0ddf6","#9eb5c8",1));
			array.Add(new SvgColor("petrol1","#ade4dc","#87b0aa",1));
			array.Add(new SvgColor("green1","#d3edc1","#aac09b",1));
			
			array.Add(new SvgColor("grey2","#b7b7b7","#6f6f6f",2));
			array.Add(new SvgColor("brown2","#c99578","#824406",2));
			array.Add(new SvgColor("yellow2","#ffe56a","#e1b351",2));
			array.Add(new SvgColor("orange2","#f68f5c","#bf521c",2));
			array.Add(new SvgColor("red2","#ee8a94","#bb3842",2));
			array.Add(new SvgColor("pink2","#dca2c7","#bc4992",2));
			array.Add(new SvgColor("purple2","#919dda","#6d5eb9",2));
			array.Add(new SvgColor("blue2","#87b0d2","#3977ab",2));
			array.Add(new SvgColor("petrol2","#79c4b9","#3d9689",2));
			array.Add(new SvgColor("green2","#b2d675","#96a07a",2));

			array.Add(new SvgColor("grey3","#737373","#404040",3));
			array.Add(new SvgColor("brown3","#9e6124","#5e3812",3));
			array.Add(new SvgColor("yellow3","#dea909","#ca7343",3));
			array.Add(new SvgColor("orange3","#d84f0a","#9a3300",3));
			array.Add(new SvgColor("red3","#bb3842","#811a23",3));
			array.Add(new SvgColor("pink3","#bc4992","#722d59",3));
			array.Add(new SvgColor("purple3","#6d5eb9","#392e73",3));
			array.Add(new SvgColor("blue3","#3977ab","#16466e",3));
			array.Add(new SvgColor("petrol3","#3d9689","#186459",3));
			array.Add(new SvgColor("green3","#70b547","#5d6e19",3));

      // The group lists keep the order of the full list; colours in any other group go only into
      // the full list and the hash.
      for (int i=0;i<array.Count;i++)
      {
	      SvgColor tmpColor = (SvgColor)array[i];
			
			  colorHash[tmpColor.Name] = tmpColor;

        if (tmpColor.Group == 1) array1.Add(tmpColor);
        else if (tmpColor.Group == 2) array2.Add(tmpColor);
        else if (tmpColor.Group == 3) array3.Add(tmpColor);
      }
    }
		
		/*!
    * @brief Връща свъответния цвят, определен от името му.
    * @param aName Име на цвят.
    * @return SvgColor
    */
		public SvgColor Color(string aName)
		{
			// An unknown name returns null rather than throwing.
			return (SvgColor)colorHash[aName];
		}

		/*!
    * @brief Връща следващия цвят от масива с цветове. 
    * @details Ако е достигнат края на масива се връща към началото.
    * @return SvgColor
    */
		public SvgColor GetNextColor()
		{
			// The cursor wraps back to the start, so after all 30 colours the sequence repeats.
			// Each instance has its own cursors.
			if (pos >= array.Count) pos=0;
			SvgColor color = (SvgColor)array[pos++];
			return color;
		}
		
    /*!
    * @brief Връща следващия цвят от масива с цветове. 
    * @details Ако е достигнат края на масива се връща към началото.
    * @return SvgColor
    */
    public SvgColor GetNextColor1()
		{
			// An empty group list would throw here. Each group defined above holds 10 colours, so
			// the cycle length is 10.
			if (pos1 >= array1.Count) pos1=0;
			SvgColor color = (SvgColor)array1[pos1++];
			return color;
		}

		/*!
    * @brief Връща следващия цвят от масива с цветове. 
    * @details Ако е достигнат края на масива се връща към началото.
    * @return SvgColor
    */
    public SvgColor GetNextColor2()
		{
			if (pos2 >= array2.Count) pos2=0;
			SvgColor color = (SvgColor)array2[pos2++];
			return color;
		}
		
    /*!
    * @brief Връща следващия цвят от масива с цветове. 
    * @details Ако е достигнат края на масива се връща към началото.
    * @return SvgColor
    */
    public SvgColor GetNextColor3()
		{
			if (pos3 >= array3.Count) pos3=0;
			SvgColor color = (SvgColor)array3[pos3++];
			return color;
		}
	}	
	
}
