using System;
using System.Data;
using System.Data.SqlClient;

namespace CalvaZa.Common
{
	/// <summary>
	/// Runs one command on a connection of its own, opened from the given connection string.
	/// </summary>
	public sealed class SqlHelper
	{
		private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
		{
			SqlCommand command = new SqlCommand(commandText, connection);
			command.CommandType = commandType;
			if (commandParameters != null)
			{
				foreach (SqlParameter parameter in commandParameters)
				{
					command.Parameters.Add(parameter);
				}
			}
			return command;
		}

		/// <summary>
		/// The reader is the caller's to close; closing it closes its connection.
		/// </summary>
		public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			SqlConnection connection = new SqlConnection(connectionString);
			try
			{
				connection.Open();
				return CreateCommand(connection, commandType, commandText, commandParameters).ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				connection.Close();
				throw;
			}
		}

		/// <summary>
		/// Returns the number of rows affected.
		/// </summary>
		public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();
				return CreateCommand(connection, commandType, commandText, commandParameters).ExecuteNonQuery();
			}
		}

		public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				DataSet dataSet = new DataSet();
				new SqlDataAdapter(CreateCommand(connection, commandType, commandText, commandParameters)).Fill(dataSet);
				return dataSet;
			}
		}
	}
}
