using System.Data;
using MySql.Data.MySqlClient;

public class DBmanager
{
	public DataTable GetDataTable(string query)
	{
		using (MySqlConnection con = new MySqlConnection(Util.getApp("ConnectionString")))
		{
			DataTable dt = new DataTable();
			// Fill opens the closed connection itself and closes it again.
			new MySqlDataAdapter(query, con).Fill(dt);
			return dt;
		}
	}

	public int ExecuteDML(string query)
	{
		using (MySqlConnection con = new MySqlConnection(Util.getApp("ConnectionString")))
		{
			// A command, unlike Fill, needs an open connection.
			con.Open();
			return new MySqlCommand(query, con).ExecuteNonQuery();
		}
	}
}
