namespace XbrlConverter.Model
{
    /// <summary>
    /// Table built from the table linkbase and kept as a 2D cell array.
    /// </summary>
    public interface ITableLinkbase
    {
        /// <summary>
        /// Флаг что данная таблица содержит в себе открытые измерения группируемые по ячейкам на оси Y
        /// </summary>
        bool HasOpenNodesX { get; }

        /// <summary>
        /// Флаг что данная таблица содержит в себе открытые измерения группируемые по ячейкам на оси X
        /// </summary>
        bool HasOpenNodesY { get; }

        /// <summary>
        /// Флаг говорящий об тои, что ровно по одному измерению группируемые по ячейкам на оси X 
        /// введён код строки
        /// </summary>
        bool HasRcCodesX { get; }

        /// <summary>
        /// Флаг говорящий об тои, что ровно по одному измерению группируемые по ячейкам на оси Y 
        /// введён код строки
        /// </summary>
        bool HasRcCodesY { get; }

        /// <summary>
        /// Флаг, что таблица уже создана (есть данные в свойстве Tab
        /// </summary>
        bool IsTableBuilt { get; }

        /// <summary>
        /// Уровень вложенности оси Х
        /// </summary>
        int HeaderXDepth { get; }

        /// <summary>
        /// Уровень вложенности оси Y
        /// </summary>
        int HeaderYDepth { get; }

        /// <summary>
        /// Уровень вложенности оси Z
        /// </summary>
        int HeaderZDepth { get; }

        /// <summary>
        /// Ячейки таблицы, записанные в массив
        /// </summary>
        ITableCell[,] Tab { get; }

        /// <summary>
        /// Длина таблицы в ширину (по X)
        /// </summary>
        int TableLengthX { get; }

        /// <summary>
        /// Длина таблицы в высоту (по Y)
        /// </summary>
        int TableLengthY { get; }
    }
}
